/*
 * Runs the parking scene: it seeds starting cash, rebuilds parked cars from PlayerPrefs, spawns
 * customers and routes lot clicks to the UI. Each lot is a child of parking, and its index n keys
 * the "Lot"+n entries that UI.BuyCar writes and LoadParking reads. LoadParking destroys and
 * re-instantiates the parked cars, so it is called again after lot data changes. The cars and
 * humans arrays are re-found by tag and shared with Human and UI.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public GameObject[] humans_prefabs;
    public GameObject[] cars_prefabs;
    public Transform human_spawns;

    /// <summary>
    /// Holds the active objects tagged Car, including the UI's preview car.
    /// </summary>
    public GameObject[] cars;
    public GameObject[] humans;

    public float popularity;

    public Transform parking;

    // Start is called before the first frame update
    void Start()
    {       
        // NewGame reads 0 when absent, as after Menu's DeleteAll, so a fresh save starts with
        // 15000 cash.
        if(PlayerPrefs.GetInt("NewGame") != 1)
        {
            PlayerPrefs.SetInt("Cash", 15000);
            PlayerPrefs.SetInt("NewGame", 1);
        }
        
        Application.targetFrameRate = 60;
        SetResolution();
        LoadParking();
    }

    void SetResolution()
    {
        Vector2 monitor = new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);
        float aspectRatio = monitor.x / monitor.y;
        // Width is fixed at 1280 and height follows the monitor's aspect, so a 1920x1080 monitor
        // gives 1280x720 fullscreen.
        Vector2 resolution = new Vector2(1280, 1280 / aspectRatio);
        Screen.SetResolution((int)resolution.x, (int)resolution.y, true);
    }

    public void LoadParking()
    {
        //Delete cars
        for (int i = 0; i < cars.Length; i++)
        {
            // Destroy takes effect at the end of the frame, so the old cars still exist when new
            // ones are made. The UI's preview car carries the tag too and stays.
            if (cars[i] != FindObjectOfType<UI>().preview_car)
                Destroy(cars[i]);
        }

        //Place cars
        for (int i = 0; i < parking.childCount; i++)
        {
            //Place cars
            if (PlayerPrefs.GetInt("Lot" + i) == 1)
            {
                // The saved Car value picks the prefab by index, and the lot transform supplies
                // its position and rotation.
                GameObject car = Instantiate(cars_prefabs[PlayerPrefs.GetInt("Lot" + i + "Car")], parking.GetChild(i).position, parking.GetChild(i).rotation);
                // The lot's first child is its empty-lot marker, hidden while a car stands there.
                parking.GetChild(i).GetChild(0).gameObject.SetActive(false);
                //Data
                car.GetComponent<Car>().front = PlayerPrefs.GetInt("Lot" + i + "CarFront");
                car.GetComponent<Car>().back = PlayerPrefs.GetInt("Lot" + i + "CarBack");
                car.GetComponent<Car>().roof = PlayerPrefs.GetInt("Lot" + i + "CarRoof");
                car.GetComponent<Car>().price = PlayerPrefs.GetInt("Lot" + i + "CarPrice");
                car.GetComponent<Car>().rarity = PlayerPrefs.GetFloat("Lot" + i + "CarRarity");
                car.GetComponent<Car>().clear = PlayerPrefs.GetInt("Lot" + i + "CarClear");
                car.GetComponent<Car>().condition = PlayerPrefs.GetFloat("Lot" + i + "CarCondition");
                // Only RGB is saved, so the three-argument Color gives the paint full alpha.
                Color col = new Color(PlayerPrefs.GetFloat("Lot" + i + "CarColorR"), PlayerPrefs.GetFloat("Lot" + i + "CarColorG"), PlayerPrefs.GetFloat("Lot" + i + "CarColorB"));
                car.GetComponent<Car>().paint_color = col;

                //Set Stuff
                car.GetComponent<Car>().SetCar();
                //Transform stuff
                car.transform.parent = parking.GetChild(i);
            }
            //Activate marker
            else
            {
                parking.GetChild(i).GetChild(0).gameObject.SetActive(true);
            }
        }

        // FindGameObjectsWithTag returns active objects, and cars destroyed above survive until
        // frame end, so this array can still list them.
        cars = GameObject.FindGameObjectsWithTag("Car");
    }

    void FixedUpdate()
    {
        // The crowd cap is cars plus five per popularity point (truncated) plus five, so 4 cars at
        // popularity 0.5 give 4 + 2 + 5 = 11. Below that cap, each physics step has a 1-in-100
        // spawn chance.
        if(humans.Length < cars.Length + (int)(popularity * 5) + 5)
            if (Random.Range(0, 100) == 50)
            {
                int selected = Random.Range(0, human_spawns.childCount);
                GameObject human = Instantiate(humans_prefabs[Random.Range(0, humans_prefabs.Length)], human_spawns.GetChild(selected).position, human_spawns.GetChild(selected).rotation);
                // The spawn point doubles as the exit the human walks back to when its life timer
                // ends.
                human.GetComponent<Human>().exit = human_spawns.GetChild(selected);
                cars = GameObject.FindGameObjectsWithTag("Car");
            }

        // Humans are re-found every step so UI can pair speech bubbles with them by index and the
        // cap sees spawns and removals.
        humans = GameObject.FindGameObjectsWithTag("Human");
    }

    private void Update()
    {
        
        if(Input.GetMouseButtonDown(0))
        {
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit))
            {
                if (hit.collider.tag == "Lot")
                {
                    // The clicked collider's sibling index is used as the lot number, so it must
                    // match the index LoadParking uses for the same Lot keys.
                    int target = hit.collider.transform.GetSiblingIndex();

                    if(PlayerPrefs.GetInt("Lot" + target) != 1)
                    {
                        // Clicks are ignored while either car dialog is open, so target_lot keeps
                        // its value under an open dialog.
                        if (!FindObjectOfType<UI>().car_dialog.activeInHierarchy && !FindObjectOfType<UI>().car_buy_dialog.activeInHierarchy)
                        {
                            FindObjectOfType<UI>().target_lot = target;
                            FindObjectOfType<UI>().OpenCarDialog(); 
                        }
                    }
                    else
                    {
                        if (!FindObjectOfType<UI>().car_dialog.activeInHierarchy && !FindObjectOfType<UI>().car_buy_dialog.activeInHierarchy)
                        {
                            FindObjectOfType<UI>().target_lot = target;
                            FindObjectOfType<UI>().OpenSetCarDialog();
                        }

                        // Holding R while clicking an owned lot clears its saved flag and reloads,
                        // which removes the car and shows the marker again.
                        if (Input.GetKey(KeyCode.R))
                        {
                            PlayerPrefs.SetInt("Lot" + target, 0);
                            LoadParking();
                        }
                    }
                }
            }
        }
    }
}
