using UnityEngine;

public class ForkliftMove : MonoBehaviour
{
    public float moveForward = 20f;
    public float speedX = 0.1f;
    private float runningPosX;
    private Vector3 origPos;
    private float smooth = 2f;
    private bool directionRight = true;
    private bool turn180;
    private Vector3 targetAngles;

    // Start is called before the first frame update
    void Start()
    {
        origPos = transform.localPosition;
    }

    /// <summary>
    /// Moves along local forward between 0 and moveForward at speedX*60 per second. At either end
    /// it clamps and starts a 180 degree turn.
    /// </summary>
    void MoveForward(bool right)
    {
        if (right)
        {
            runningPosX += speedX * 60f * Time.deltaTime;
            if (runningPosX >= moveForward)
            {
                turn180 = true;
                targetAngles = transform.eulerAngles + new Vector3(0, transform.eulerAngles.y < 180f ? 180f : -180f, 0);
                runningPosX = moveForward;
            }
            transform.localPosition = origPos + Vector3.forward * runningPosX;
        }
        else
        {
            runningPosX -= speedX * 60f * Time.deltaTime;
            if (runningPosX <= 0f)
            {
                turn180 = true;
                targetAngles = transform.eulerAngles + new Vector3(0, transform.eulerAngles.y < 180f ? 180f : -180f, 0);
                runningPosX = 0f;
            }
            transform.localPosition = origPos + Vector3.forward * runningPosX;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (turn180 == false)
        {
            MoveForward(directionRight);
        }
        else
        {
            // Ends the turn within 5 degrees and snaps to the target. The target is kept within
            // 0–360, where eulerAngles y is read back, by turning back from above 180 degrees.
            if (Mathf.Abs(transform.eulerAngles.y - targetAngles.y) < 5f)
            {
                turn180 = false;
                transform.eulerAngles = targetAngles;
                directionRight = !directionRight;
            }
            else
            {
                // Lerps the raw Euler angles instead of using shortest-path rotation, so this
                // relies on the target being 180 degrees ahead or behind.
                transform.eulerAngles = Vector3.Lerp(transform.eulerAngles, targetAngles, smooth * Time.deltaTime);
            }
        }
    }
}
