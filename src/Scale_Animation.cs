using UnityEngine;

public class Scale_Animation : MonoBehaviour
{
    public Vector3 directions;
    public float pulse_scale;
    public float pulse_speed;

    // Start is called before the first frame update
    void Start()
    {
    }

    void FixedUpdate()
    {
        // PingPong gives a triangle wave from 0 to 1; the scale swings from 1 to 1+pulse_scale on
        // each axis weighted by directions.
        float pulse = Mathf.PingPong(Time.time * pulse_speed, 1f) * pulse_scale;
        transform.localScale = new Vector3((1f + (pulse * directions.x)), (1f + (pulse * directions.y)), (1f + (pulse * directions.z)));
    }
}
