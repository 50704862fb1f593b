/*
 * Drives a car forward with keyboard drift steering. Holding "a" or "d" turns the transform,
 * swings the car body toward a drift angle and holds speed at the drifting maximum. Releasing both
 * lets the car accelerate to full speed and straighten its body. Each frame, Update reads the
 * keys, then UpdateCarDrift sets the body angle, updates speed, moves, turns or straightens, and
 * lays skid marks under each wheel. Start must run first to find the "Skidmarks" object and create
 * the per-wheel skid index array.
 */
using UnityEngine;

public class ControlCarDrift : MonoBehaviour
{
    public float carSpeedMax = 25f;
    public float carDriftingSpeedMax = 12f;
    public float carAcceleration = 15f;
    public float carTurningSpeedMax = 220f;
    public float carTurningAcceleration = 300f;
    public float driftAngleChangeSpeed = 70f;

    public float driftAngleMax = 50f;
    /// <summary>
    /// Upper limit for driftAngleChangeCurrent, the rate ramp used while the body straightens.
    /// </summary>
    private float driftAngleChangeMax = 2f;

    public bool pressingLeft;
    public bool pressingRight;

    public float currentCarSpeed;
    public float currentCarTurningSpeed;
    public float currentDriftAngle;

    public GameObject carbody;
    public float originalYcarAngle;

    public Transform[] Wheels;
    // skid marks
    private SkidMarks skid;
    /// <summary>
    /// Holds one entry per wheel, storing the value AddSkidMark returned last time so it can be
    /// passed back. It is sized for four wheels, so Wheels must not have more than four entries.
    /// </summary>
    private int[] lastSkid;

    public float driftAngleChangeStart;
    private float driftAngleChangeCurrent;

    // Start is called before the first frame update
    void Start()
    {
        if (carbody != null)
        {
            originalYcarAngle = carbody.transform.eulerAngles.y;
        }
        skid = GameObject.Find("Skidmarks").GetComponent<SkidMarks>();
        lastSkid = new int[4];
        for (int i = 0; i < lastSkid.Length; i++)
        {
            lastSkid[i] = -1;
        }
    }

    void TurnKeyReset()
    {
        driftAngleChangeCurrent = driftAngleChangeStart;
        currentCarTurningSpeed = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Because of the else-if, if both keys go down in the same frame, "a" wins.
        if (Input.GetKeyDown("a"))
        {
            print("a key was pressed");
            pressingLeft = true;
            pressingRight = false;
            TurnKeyReset();
        }
        else if (Input.GetKeyDown("d"))
        {
            print("d key was pressed");
            pressingRight = true;
            pressingLeft = false;
            TurnKeyReset();
        }

        // Releasing a key clears only its own flag. Every press or release resets the turning
        // speed and the straightening ramp through TurnKeyReset.
        if (Input.GetKeyUp("a"))
        {
            print("a key was released");
            pressingLeft = false;
            TurnKeyReset();
        }
        if (Input.GetKeyUp("d"))
        {
            print("d key was released");
            pressingRight = false;
            TurnKeyReset();
        }

        UpdateCarDrift();
    }

    void UpdateCarSpeed()
    {
        // When drifting, speed moves toward carDriftingSpeedMax from either side. With the
        // defaults, a car at 25 that starts a drift loses 15 per second and reaches 12 after about
        // 0.87 s.
        if (!pressingLeft && !pressingRight)
        {
            currentCarSpeed = currentCarSpeed + (carAcceleration * Time.deltaTime);
            if (currentCarSpeed > carSpeedMax)
            {
                currentCarSpeed = carSpeedMax;
            }
        }
        else
        {
            // If speed is less than drift speed
            if (currentCarSpeed < carDriftingSpeedMax)
            {
                currentCarSpeed = currentCarSpeed + (carAcceleration * Time.deltaTime);

                if (currentCarSpeed > carDriftingSpeedMax)
                {
                    currentCarSpeed = carDriftingSpeedMax;
                }
            }
            else if (currentCarSpeed > carDriftingSpeedMax)
            {
                currentCarSpeed = currentCarSpeed - (carAcceleration * Time.deltaTime);
                if (currentCarSpeed < carDriftingSpeedMax)
                {
                    currentCarSpeed = carDriftingSpeedMax;
                }
            }

        }
    }

    void UpdateCarDrift()
    {
        if (carbody != null)
        {
            // The body's local yaw is set from the drift angle left by the previous frame, before
            // this frame updates it. The body turns relative to its parent while the transform
            // keeps heading forward.
            carbody.transform.localEulerAngles = new Vector3(0f, currentDriftAngle, 0);
        }

        UpdateCarSpeed();

        // move forward
        transform.position = transform.position + (transform.forward * currentCarSpeed * Time.deltaTime);

        // adjustAmt is +1 for right and -1 for left. When neither key is held, the turning block
        // below is skipped and this value is not used.
        float adjustAmt = 1;
        if (pressingLeft)
        {
            adjustAmt = -1f;
        }

        if (pressingLeft || pressingRight)
        {
            // Turning speed ramps up at 300 degrees per second squared and caps at 220, which it
            // reaches after about 0.73 s with the defaults.
            currentCarTurningSpeed = currentCarTurningSpeed + (carTurningAcceleration * Time.deltaTime);
            if (currentCarTurningSpeed > carTurningSpeedMax)
            {
                currentCarTurningSpeed = carTurningSpeedMax;
            }

            // With driftAngleChangeSpeed 70, the drift angle changes 70 degrees per second and
            // hits the ±50 limit in about 0.71 s.
            currentDriftAngle = currentDriftAngle + (adjustAmt * driftAngleChangeSpeed * Time.deltaTime);
            if (currentDriftAngle > driftAngleMax)
            {
                currentDriftAngle = driftAngleMax;
            }
            if (currentDriftAngle < -driftAngleMax)
            {
                currentDriftAngle = -driftAngleMax;
            }

            // turning left or right
            transform.eulerAngles = transform.eulerAngles + (adjustAmt * new Vector3(0, currentCarTurningSpeed * Time.deltaTime, 0));
        }
        if (!pressingLeft && !pressingRight)
        {
            StraightenTheCar();
        }

        DrawSkidMarks();
    }

    void StraightenTheCar()
    {
        // The ramp grows by 6 per second up to driftAngleChangeMax. The step is 60 times the ramp
        // per second, so at a ramp of 2 the angle closes at 120 degrees per second.
        driftAngleChangeCurrent = driftAngleChangeCurrent + (6 * Time.deltaTime);
        if (driftAngleChangeCurrent > driftAngleChangeMax)
        {
            driftAngleChangeCurrent = driftAngleChangeMax;
        }

        float step = (driftAngleChangeCurrent* 60) * Time.deltaTime;
        if (currentDriftAngle > 0)
        {
            currentDriftAngle -= step;
            // When the angle crosses zero, the ramp goes back to driftAngleChangeStart for the
            // next straightening.
            if (currentDriftAngle < 0)
            {
                driftAngleChangeCurrent = driftAngleChangeStart;
            }
        }

        if (currentDriftAngle < 0)
        {
            currentDriftAngle += step;
            if (currentDriftAngle > 0)
            {
                driftAngleChangeCurrent = driftAngleChangeStart;
            }
        }
    }


    void DrawSkidMarks()
    {
        for (int i=0;i< Wheels.Length; i++)
        {
            Vector3 pos = Wheels[i].position;
            // A mark is added for every wheel on every frame, with a fixed intensity of 1 and an
            // upward normal, whether or not the car is drifting.
            lastSkid[i] = skid.AddSkidMark(pos, Vector3.up, 1, lastSkid[i]);
        }
    }
}
