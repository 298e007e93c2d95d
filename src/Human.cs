/*
 * Moves one customer with a NavMeshAgent. It mills around a random tagged car, may buy it near the
 * end of its inspection timer, switches cars when that timer expires, and walks back to its exit
 * once the life timer ends. Timers drop 0.02 per physics step. A sale credits Cash, clears the
 * lot's entry and has GameManager rebuild the parking before the human destroys itself.
 */
using UnityEngine;
using UnityEngine.AI;

public class Human : MonoBehaviour
{
    public Animator animator;

    public int balance;

    public GameObject[] cars;
    public GameObject selected_car;

    public NavMeshAgent agent;
    public float car_timer;

    public float life_timer;

    public bool buy_check;
    public Transform exit;

    public string speech;
    public bool speaking;
    public float speak_timer;
    public speech speech_asset;

    public bool want_coffee;

    // Start is called before the first frame update
    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        // Each customer walks at 30% to 110% of the agent's configured speed.
        agent.speed *= Random.Range(0.3f, 1.1f);

        cars = GameObject.FindGameObjectsWithTag("Car");
        // The pick can be the UI's preview car, since it also carries the Car tag.
        selected_car = cars[Random.Range(0, cars.Length)];

        // Inspection time scales with rarity. A base of 5 to 14 at rarity 2 gives 10 to 28; at
        // rarity 0 it is 0, and the next step picks another car.
        car_timer = Random.Range(5, 15) * selected_car.GetComponent<Car>().rarity;
        life_timer = Random.Range(60, 90);

        agent.SetDestination(selected_car.transform.position);

        // Cars priced at 100000 or more never sell, since balance stays below that.
        balance = Random.Range(0, 100000);
    }

    void FixedUpdate()
    {
        if (speak_timer > 0) {
            speak_timer -= 0.02f;
            speaking = true;
        }
        else
        {
            speaking = false;

            // Each silent step has a 1-in-500 chance to start a line lasting 5 to 9 seconds.
            if(Random.Range(0, 500) == 250)
            {
                speak_timer = Random.Range(5, 10);
                speech = speech_asset.text[Random.Range(0, speech_asset.text.Length)];
            }
        }

        animator.speed = agent.velocity.magnitude * 1.6f;

        if (!want_coffee)
        {
            if (life_timer > 0)
            {
                life_timer -= 0.02f;

                if (selected_car != null)
                {
                    // The destination is re-jittered within 2 units of the car every step, which
                    // keeps the human moving around it.
                    agent.SetDestination(selected_car.transform.position + new Vector3(Random.Range(-2.0f, 2.0f), 0, Random.Range(-2.0f, 2.0f)));

                    if (car_timer > 0)
                    {
                        if (Vector3.Distance(transform.position, selected_car.transform.position) < 3)
                        {
                            //Check car
                            car_timer -= 0.02f;
                            // The buy test runs once per car, when under 3 seconds of inspection
                            // remain. For example, rarity 2 and condition 0.5 give a roll range of
                            // 5/3/1.5 ≈ 1.11, so about 90% pass; rarity 0 and condition 0.3 give ≈
                            // 3.85, so about 26% pass.
                            if (!buy_check && car_timer < 3)
                            {
                                // To sell, the car must stand on a lot (not the UI's preview car),
                                // the roll must be under 1, the price must be under
                                // condition*50000, and the human must afford it. Higher rarity and
                                // condition shrink the roll's range.
                                if (selected_car != FindObjectOfType<UI>().preview_car && Random.Range(0.0f, 5.0f / (1f + selected_car.GetComponent<Car>().rarity) / (1 + selected_car.GetComponent<Car>().condition)) < 1f && selected_car.GetComponent<Car>().condition * 50000 > selected_car.GetComponent<Car>().price && balance >= selected_car.GetComponent<Car>().price)
                                {
                                    FindObjectOfType<UI>().AddedMoney(selected_car.GetComponent<Car>().price);
                                    PlayerPrefs.SetInt("Cash", PlayerPrefs.GetInt("Cash") + selected_car.GetComponent<Car>().price);
                                    FindObjectOfType<UI>().ResetStats();
                                    // LoadParking parents each car under its lot, so the parent's
                                    // sibling index is the lot number to clear before the rebuild.
                                    PlayerPrefs.SetInt("Lot" + selected_car.transform.parent.GetSiblingIndex(), 0);
                                    Destroy(selected_car);
                                    FindObjectOfType<GameManager>().LoadParking();
                                    Destroy(gameObject);
                                }                            
                                buy_check = true;
                            }
                        }
                    }
                    else
                    {
                        cars = GameObject.FindGameObjectsWithTag("Car");
                        selected_car = cars[Random.Range(0, cars.Length)];
                        car_timer = Random.Range(10, 20);
                        buy_check = false;
                    }
                }
                else
                {
                    // Destroyed Unity objects compare equal to null, so a sold car makes the human
                    // pick another.
                    cars = GameObject.FindGameObjectsWithTag("Car");
                    selected_car = cars[Random.Range(0, cars.Length)];
                    car_timer = Random.Range(10, 20);
                    buy_check = false;
                }
            }
            else
            {
                agent.SetDestination(exit.position + new Vector3(Random.Range(-2.0f, 2.0f), 0, Random.Range(-2.0f, 2.0f)));


                if (Vector3.Distance(transform.position, exit.position) < 2)
                {
                    Destroy(gameObject);
                }
            }

            // With 5 to 60 seconds of life left, each step has a 1-in-2500 chance to want coffee.
            if(life_timer < 60 && life_timer > 5 && Random.Range(0, 2500) == 500)
            {
                want_coffee = true;
            }
        }
        else
        {
            // The flag clears on the next step, and that step skips movement and timer updates.
            want_coffee = false;
        }


    }
}
