/*
 * Rolls and shows a car's random build and value. RandomizeCar picks condition, rarity, price,
 * paint, gloss and one child index per part group, then calls SetCar. SetCar activates only the
 * chosen child under each of Front, Back and Roof and paints that child's Body materials.
 * GameManager instead fills these fields from saved prefs and calls SetCar directly, while UI
 * rerolls its preview car through RandomizeCar.
 */
using UnityEngine;

public class Car : MonoBehaviour
{
    /// <summary>
    /// When true the car rolls itself on Start; otherwise other code must set its fields and call
    /// SetCar, as LoadParking does.
    /// </summary>
    public bool Pre_Random_Car;

    public float price_multiplier;
    public float condition;
    public int price;
    public float rarity;

    public int front;
    public int back;
    public int roof;
    public int wheels;

    public Color paint_color;
    public float clear;
    
    // Start is called before the first frame update
    void Start()
    {
        if (Pre_Random_Car)
            RandomizeCar();
    }

    public void RandomizeCar()
    {
		
        condition = Random.Range(0.3f, 1f);
        // Rarity ranges from 0 to 3 scaled by price_multiplier, so a multiplier of 1.5 allows up
        // to 4.5.
        rarity = Random.Range(0f, 3f) * price_multiplier;
        // The int overload excludes its max, so the base is 10000 to 14999. For example, 12000 ×
        // condition 0.5 × (1 + 1/2) at rarity 1 × multiplier 1 gives 9000.
        price = (int)(Random.Range(10000, 15000) * condition * (1f + rarity / 2f) * price_multiplier);



        paint_color = Random.ColorHSV(0f, 1f, 0f, 0.8f, 0f, 1f);
        // The int overload returns 0 or 1, so gloss is either fully matte or fully glossy.
        clear = Random.Range(0, 2);

        // Each index is a valid child position in its group because the int max is exclusive.
        front = Random.Range(0, transform.Find("Front").childCount);
        back = Random.Range(0, transform.Find("Back").childCount);
        roof = Random.Range(0, transform.Find("Roof").childCount);

        SetCar();
    }

    public void SetCar()
    {
        Transform selected = transform.Find("Front");

        int sel = front;
        for (int i = 0; i < selected.childCount; i++)
        {
            if (sel == i)
            {
                selected.GetChild(i).gameObject.SetActive(true);
                // Reading MeshRenderer.materials gives this renderer its own material instances,
                // so the paint stays on this car and does not reach others that share the asset.
                for (int j = 0; j < selected.GetChild(i).GetComponent<MeshRenderer>().materials.Length; j++)
                {
                    if (selected.GetChild(i).GetComponent<MeshRenderer>().materials[j].name.Contains("Body"))
                    {
                        selected.GetChild(i).GetComponent<MeshRenderer>().materials[j].color = paint_color;
                        selected.GetChild(i).GetComponent<MeshRenderer>().materials[j].SetFloat("_Glossiness", clear);
                    }
						
                }
            }
            else
                selected.GetChild(i).gameObject.SetActive(false);
        }

        selected = transform.Find("Back");

        sel = back;
        for (int i = 0; i < selected.childCount; i++)
        {
            if (sel == i)
            {
                selected.GetChild(i).gameObject.SetActive(true);
                for (int j = 0; j < selected.GetChild(i).GetComponent<MeshRenderer>().materials.Length; j++)
                {
                    if (selected.GetChild(i).GetComponent<MeshRenderer>().materials[j].name.Contains("Body"))
                    {
                        selected.GetChild(i).GetComponent<MeshRenderer>().materials[j].color = paint_color;
                        selected.GetChild(i).GetComponent<MeshRenderer>().materials[j].SetFloat("_Glossiness", clear);
                    }
                }
            }
            else
                selected.GetChild(i).gameObject.SetActive(false);
        }

        selected = transform.Find("Roof");

        sel = roof;
        for (int i = 0; i < selected.childCount; i++)
        {
            if (sel == i)
            {
                selected.GetChild(i).gameObject.SetActive(true);
                for (int j = 0; j < selected.GetChild(i).GetComponent<MeshRenderer>().materials.Length; j++)
                {
                    if (selected.GetChild(i).GetComponent<MeshRenderer>().materials[j].name.Contains("Body"))
                    {
                        selected.GetChild(i).GetComponent<MeshRenderer>().materials[j].color = paint_color;
                        selected.GetChild(i).GetComponent<MeshRenderer>().materials[j].SetFloat("_Glossiness", clear);
                    }
                }
            }
            else
                selected.GetChild(i).gameObject.SetActive(false);
        }
    }

    void FixedUpdate()
    {
        
    }

    
}
