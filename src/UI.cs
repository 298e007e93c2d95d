/*
 * Owns the HUD and both car dialogs. For buying, a lot click sets target_lot and opens the buy
 * dialog, and NextCar rerolls preview_car. BuyCar then saves the car under "Lot"+target_lot keys,
 * deducts Cash and has GameManager reload the parking. Owned lots use the set dialog, whose price
 * and repair actions edit those saved keys and reload too. ResetStats copies the Cash pref to
 * bank_text, money_text flashes each change, and pooled bubbles follow GameManager's humans.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UI : MonoBehaviour
{
    /// <summary>
    /// Converts screen pixels to canvas reference units, averaged over both axes.
    /// </summary>
    public float scale_factor;
    public CanvasScaler canvas_scaler;

    public GameManager game_manager;

    public Text bank_text;
    public Text money_text;
    public Color positive_color;
    public Color negative_color;
    public GameObject dialog_prefab;
    public GameObject[] dialogs;
    
    //Car dialog for buying
    public bool buy_car_dialog_active;
    /// <summary>
    /// Lot index the open dialog acts on, set by GameManager's click handler.
    /// </summary>
    public int target_lot;
    public GameObject car_cam;
    public GameObject car_buy_dialog;
    public GameObject preview_car;
    public Text condition_text;
    public Text price_text;
    public Text rarity_text;

    //Car dialog for owned cars
    public GameObject car_dialog;
    public Text set_condition_text;
    public Text set_price_text;
    public Text repair_price_text;
    /// <summary>
    /// Cost last shown in the set dialog; RepairCar charges this cached value.
    /// </summary>
    public int repair_price;

    //Pause dialog
    public GameObject pause_menu;

    // Start is called before the first frame update
    void Start()
    {
        // For example, a 1280x720 reference on a 2560x1440 screen gives (0.5 + 0.5) / 2 = 0.5.
        scale_factor = (canvas_scaler.referenceResolution.x / Screen.width + canvas_scaler.referenceResolution.y / Screen.height) / 2;

        // Fifty pooled bubbles cap how many humans can show speech at once.
        dialogs = new GameObject[50];
        for (int i = 0; i < dialogs.Length; i++)
        {
            dialogs[i] = Instantiate(dialog_prefab, Vector3.zero, Quaternion.identity);
            // Each copy is parented beside the prefab on the same canvas, then reset to unit scale
            // and the parent's origin.
            dialogs[i].transform.SetParent(dialog_prefab.transform.parent);
            dialogs[i].transform.localScale = new Vector3(1,1,1);
            dialogs[i].transform.localPosition = new Vector3();
            dialogs[i].transform.localRotation = Quaternion.identity;
        }

        ResetStats();
    }

    public void ResetStats()
    {
        bank_text.text = PlayerPrefs.GetInt("Cash").ToString();
    }

    public void OpenSetCarDialog()
    {
        car_dialog.gameObject.SetActive(true);
        set_condition_text.text = (PlayerPrefs.GetFloat("Lot" + target_lot + "CarCondition") * 100).ToString("F0") + "%";
        set_price_text.text = (PlayerPrefs.GetInt("Lot" + target_lot + "CarPrice")).ToString("F0");

        // Cars at 99% condition or better hide the repair row.
        if (PlayerPrefs.GetFloat("Lot" + target_lot + "CarCondition") < 0.99f)
        {
            // Repair cost is (1 + rarity) × 2500 × missing condition, so rarity 1 at condition 0.6
            // costs 2 × 2500 × 0.4 = 2000.
            repair_price = (int)((1 + PlayerPrefs.GetFloat("Lot" + target_lot + "CarRarity")) * 2500 * (1f - PlayerPrefs.GetFloat("Lot" + target_lot + "CarCondition")));
            repair_price_text.text = "-" + repair_price.ToString("F0");

            repair_price_text.transform.parent.gameObject.SetActive(true);
        }
        else
            repair_price_text.transform.parent.gameObject.SetActive(false);
    }

    public void CloseSetCarDialog()
    {
        car_dialog.gameObject.SetActive(false);

        // Reloading rebuilds the parked cars from prefs so edits made in the dialog take effect.
        game_manager.LoadParking();
    }

    /// <summary>
    /// num is 1 to raise the price by 1000 or -1 to lower it; other values only refresh the
    /// display.
    /// </summary>
    public void SetCarPrice(int num)
    {
        if (num == 1)
            PlayerPrefs.SetInt("Lot" + target_lot + "CarPrice", PlayerPrefs.GetInt("Lot" + target_lot + "CarPrice") + 1000);
        // Lowering runs only above 2000, so a lowered price always ends above 1000.
        if (num == -1 && PlayerPrefs.GetInt("Lot" + target_lot + "CarPrice") > 2000)
            PlayerPrefs.SetInt("Lot" + target_lot + "CarPrice", PlayerPrefs.GetInt("Lot" + target_lot + "CarPrice") - 1000);

        set_price_text.text = (PlayerPrefs.GetInt("Lot" + target_lot + "CarPrice")).ToString("F0");

        if (PlayerPrefs.GetFloat("Lot" + target_lot + "CarCondition") < 0.99f)
        {
            repair_price = (int)((1 + PlayerPrefs.GetFloat("Lot" + target_lot + "CarRarity")) * 2500 * (1f - PlayerPrefs.GetFloat("Lot" + target_lot + "CarCondition")));
            repair_price_text.text = "-" + repair_price.ToString("F0");

            repair_price_text.transform.parent.gameObject.SetActive(true);
        }
        else
            repair_price_text.transform.parent.gameObject.SetActive(false);

        // The reload hands the new price to the Car that customers check when deciding to buy.
        game_manager.LoadParking();
    }

    /// <summary>
    /// Proceeds only if Cash covers repair_price; condition is then saved as 1, which hides the row
    /// on the next open.
    /// </summary>
    public void RepairCar()
    {
        if(PlayerPrefs.GetInt("Cash") >= repair_price)
        {
            PlayerPrefs.SetFloat("Lot" + target_lot + "CarCondition", 1f);
            PlayerPrefs.SetInt("Cash", PlayerPrefs.GetInt("Cash") - repair_price);

            set_condition_text.text = (PlayerPrefs.GetFloat("Lot" + target_lot + "CarCondition") * 100).ToString("F0") + "%";
            set_price_text.text = (PlayerPrefs.GetInt("Lot" + target_lot + "CarPrice")).ToString("F0");

            repair_price_text.transform.parent.gameObject.SetActive(false);

            game_manager.LoadParking();
            ResetStats();
        }
    }

    public void OpenCarDialog()
    {
        car_cam.gameObject.SetActive(true);
        car_buy_dialog.gameObject.SetActive(true);
        NextCar();
    }

    public void CloseCarDialog()
    {
        car_cam.gameObject.SetActive(false);
        car_buy_dialog.gameObject.SetActive(false);
    }

    public void NextCar()
    {
        preview_car.GetComponent<Car>().RandomizeCar();
        // The preview faces 180 degrees, then FixedUpdate spins it one degree per step.
        preview_car.transform.eulerAngles = new Vector3(0, 180, 0);

        price_text.text = preview_car.GetComponent<Car>().price.ToString();
        condition_text.text = (preview_car.GetComponent<Car>().condition * 100).ToString("F0") + "%";

        // Rarity can reach 3 × price_multiplier, so the labels from 3.5 up need a multiplier above
        // 1. Each later threshold overwrites the earlier label.
        rarity_text.text = "Common";

        if (preview_car.GetComponent<Car>().rarity >= 1.5f)
            rarity_text.text = "Not Rare";
        if (preview_car.GetComponent<Car>().rarity >= 2.5f)
            rarity_text.text = "Rare";
        if (preview_car.GetComponent<Car>().rarity >= 3.5f)
            rarity_text.text = "Very Rare!";
        if (preview_car.GetComponent<Car>().rarity >= 4.5f)
            rarity_text.text = "Insanely Rare!";
    }

    public void BuyCar()
    {
        if(PlayerPrefs.GetInt("Cash") >= preview_car.GetComponent<Car>().price)
        {
            // Each field is saved under the key LoadParking reads back for this lot.
            int n = target_lot;
            PlayerPrefs.SetInt("Lot" + n, 1);
            PlayerPrefs.SetInt("Lot" + n + "CarPrice", preview_car.GetComponent<Car>().price);
            PlayerPrefs.SetFloat("Lot" + n + "CarRarity", preview_car.GetComponent<Car>().rarity);
            // Gloss is 0 or 1 from RandomizeCar, so the int cast keeps it.
            PlayerPrefs.SetInt("Lot" + n + "CarClear", (int)preview_car.GetComponent<Car>().clear);
            PlayerPrefs.SetInt("Lot" + n + "CarFront", preview_car.GetComponent<Car>().front);
            PlayerPrefs.SetInt("Lot" + n + "CarBack", preview_car.GetComponent<Car>().back);
            PlayerPrefs.SetInt("Lot" + n + "CarRoof", preview_car.GetComponent<Car>().roof);
            PlayerPrefs.SetFloat("Lot" + n + "CarColorR", preview_car.GetComponent<Car>().paint_color.r);
            PlayerPrefs.SetFloat("Lot" + n + "CarColorG", preview_car.GetComponent<Car>().paint_color.g);
            PlayerPrefs.SetFloat("Lot" + n + "CarColorB", preview_car.GetComponent<Car>().paint_color.b);
            PlayerPrefs.SetFloat("Lot" + n + "CarCondition", preview_car.GetComponent<Car>().condition);

            PlayerPrefs.SetInt("Cash", PlayerPrefs.GetInt("Cash") - preview_car.GetComponent<Car>().price);

            SpentMoney(preview_car.GetComponent<Car>().price);

            // The reload comes first so the bought car appears; then the preview is rerolled for
            // the next offer and the dialog closes.
            game_manager.LoadParking();
            NextCar();
            ResetStats();
            CloseCarDialog();
        }
    }

    public void AddedMoney(int amount)
    {
        money_text.text = "+ " + amount;
        money_text.color = positive_color;
        money_text.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        ResetStats();
    }

    public void SpentMoney(int amount)
    {
        money_text.text = "- " + amount;
        money_text.color = negative_color;
        money_text.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        ResetStats();
    }

    void FixedUpdate()
    {
        // Each step blends the flash 0.5% toward transparent black, so it fades gradually.
        if (money_text.color.a > 0)
            money_text.color = Color.Lerp(money_text.color, Color.clear, 0.005f);
        money_text.transform.localScale = Vector3.Lerp(money_text.transform.localScale, new Vector3(1f,1f,1f), 0.1f);

        // Bubble i follows humans[i], so the pairing shifts whenever GameManager re-finds that
        // array.
        for (int i = 0; i < dialogs.Length; i++)
        {
            if(i < game_manager.humans.Length)
            {
                if (game_manager.humans[i] != null)
                    if (game_manager.humans[i].GetComponent<Human>().speaking)
                    {
                        // The screen position half a unit above the human is scaled into canvas
                        // units.
                        dialogs[i].GetComponent<RectTransform>().anchoredPosition = Camera.main.WorldToScreenPoint(game_manager.humans[i].transform.position + (Vector3.up * 0.5f)) * scale_factor;
                        dialogs[i].transform.GetChild(0).GetComponent<Text>().text = game_manager.humans[i].GetComponent<Human>().speech;
                        dialogs[i].gameObject.SetActive(true);
                    }
                    else
                        dialogs[i].gameObject.SetActive(false);
            }
            else
                dialogs[i].gameObject.SetActive(false);
        }

        if (preview_car.activeInHierarchy)
            preview_car.transform.Rotate(0, 1, 0);
    }

    private void Update()
    {
        // Keys 1 and 2 show a random spent or gained flash without changing Cash.
        if (Input.GetKeyDown(KeyCode.Alpha1))
            SpentMoney(Random.Range(100, 1000));
        if (Input.GetKeyDown(KeyCode.Alpha2))
            AddedMoney(Random.Range(100, 1000));
    }

    public void Pause()
    {
        pause_menu.SetActive(true);
    }

    public void Exit()
    {
        Application.Quit();
    }

    public void Continue()
    {
        pause_menu.SetActive(false);
    }

    public void BackToMenu()
    {
        SceneManager.LoadScene("menu");
    }

}
