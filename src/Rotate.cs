using UnityEngine;

public class Rotate : MonoBehaviour
{
    public float rotationSpeed = 1f;
    // Update is called once per frame
    void Update()
    {
        // Turns by rotationSpeed degrees per frame, not per second, so the speed depends on frame
        // rate.
        transform.Rotate(0f, rotationSpeed, 0f);
    }
}
