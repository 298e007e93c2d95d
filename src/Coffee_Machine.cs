using UnityEngine;

public class Coffee_Machine : MonoBehaviour
{
    public float coffee_level = 1f;

    // Start is called before the first frame update
    void Start()
    {
    }

    void FixedUpdate()
    {

    }

    /// <summary>
    /// Each coffee takes 0.1; the level is checked only before subtracting, so it can end slightly
    /// below zero.
    /// </summary>
    public void BuyCoffee()
    {
        if (coffee_level > 0)
            coffee_level -= 0.1f;
    }

    public void RefillCoffee()
    {
        coffee_level = 1;
    }
}
