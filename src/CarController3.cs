/*
 * Moves one car through a drift-driving game and handles its damage, effects and upgrade visuals.
 * Each frame, if GameData marks this object as the current car, Update reads left and right turn
 * input and changes a signed steering angle. It then moves the car either straight along Forward
 * or around a drift circle whose radius shrinks as the angle grows. Update shares angle,
 * driftCircleCenter and prevState with its helpers, and the Position, Forward and Rotation
 * properties keep cached copies that write through to the transform. The same Update also drives
 * an opening "init drift" phase, body tilt and front-wheel steering visuals, skid marks and the
 * slow-down after success. Collisions with tagged objects lower GameData.data.carHealth or wreck
 * the car, and upgrade level n is shown by turning on upgradeLevels[n − 1].
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One instance sits on each car object, but only the car that GameData.data.currentCar names is
/// steered and moved by Update.
/// </summary>
public class CarController3 : MonoBehaviour {

    /// <summary>
    /// Speed accelerates toward this cap, and the held-key speed is a fraction of it.
    /// </summary>
    public float MaxSpeed = 15.0f;
    /// <summary>
    /// Each frame adds MaxSpeed × deltaTime / this value. With 15 and 0.5 that is 30 units/s², so
    /// the car reaches full speed from rest in 0.5 s.
    /// </summary>
    public float AcclerationTimeToMaxSpeed = 0.5f;
    /// <summary>
    /// While A or D is held, speed is pinned to this fraction of MaxSpeed, for example 0.5 × 15 =
    /// 7.5.
    /// </summary>
    [Range(0f, 1f)]
    public float SpeedFactorAfterDrift = 0.5f;

    /// <summary>
    /// Bounds the steering angle in degrees on both sides, and divides the angle to get the 0–1
    /// value that picks the drift radius.
    /// </summary>
    public float MaxAngle = 20.0f;
    /// <summary>
    /// Numerator of the per-frame step around the drift circle; the step is divided by the radius,
    /// so a tighter circle turns faster.
    /// </summary>
    public float RotatingSpeed = 100.0f;
    /// <summary>
    /// Degrees per second the steering angle grows while a turn is held. It also scales how fast
    /// the radius may catch up.
    /// </summary>
    public float TurningSpeed = 20.0f;
    /// <summary>
    /// Degrees per second the angle falls back toward zero when no turn is held.
    /// </summary>
    public float StraighteningSpeed = 100.0f;

    /// <summary>
    /// The drift radius is lerped from MaxRadius at angle 0 down to MinRadius at MaxAngle. For
    /// example, angle 10 of 20 gives 0.5, so the radius is 100 − 48 = 52.
    /// </summary>
    public float MinRadius = 4.0f;
    public float MaxRadius = 100.0f;

    public bool DrawDebug = true;
    /// <summary>
    /// Wheels is indexed in step with lastSkid, lastPositions and MonsterWheels. TireSmokers is
    /// replaced in Awake by a scene-wide tag search.
    /// </summary>
    public Transform[] Wheels;
    public Transform[] FrontWheels;   //前サイドウィール2つ
    public Transform CarBody;
    public GameObject[] TireSmokers;

    /// <summary>
    /// Upgrade effect prefabs, each spawned as a child of the car by
    /// StartUpgradeAnimationAndUpgradeCar when assigned.
    /// </summary>
    public GameObject upgradeFocusEffectPrefab;
    public GameObject upgradedDoneEffectPrefab;
    public GameObject upgradedSmokeEffectPrefab;


    /// <summary>
    /// Limit in degrees for CurrentBodyTilt on either side.
    /// </summary>
    private float MaxBodyTilt = 10.0f;

    private GameObject upgradeFocusEffect;


    /// <summary>
    /// Signed body roll in degrees: it rises while turning left, falls while turning right and
    /// eases back to zero otherwise.
    /// </summary>
    private float CurrentBodyTilt = 0.0f;

    /// <summary>
    /// One child named MonsterWheel per wheel, found in Start; an entry stays null when a wheel has
    /// none. The array itself stays null for gallery cars.
    /// </summary>
    private Transform[] MonsterWheels = null;



    /// <summary>
    /// Backing fields. mPosition is read from the transform only once, when ThisTransform is first
    /// built; after that only the Position setter changes it.
    /// </summary>
    private Transform mThisTransform;
    private Vector3 mPosition;
    private Vector3 mForward;
    private float mSpeed;
    private Vector3 mRotation;

    /// <summary>
    /// lastSkid holds, per wheel, the value AddSkidMark returned last frame, passed back on the
    /// next call. It is −1 before any mark and while marks are suspended.
    /// </summary>
    public SkidMarks skid;
    public int[] lastSkid;

    /// <summary>
    /// Starts true, so the first playing frame begins an init drift if a turn is held. With no
    /// input it is cleared at once.
    /// </summary>
    private bool doingInitDrifting = true;
    /// <summary>
    /// Stays None until the first frame of an init drift fixes its direction from the held input.
    /// </summary>
    private InputState initDriftDirection = InputState.None;  //初期ドリフトの方向

    //初期ドリフトイネーブル
    public float InitDriftingLenghtInSeconds = 3.0f;
    /// <summary>
    /// InitDriftingLenghtInSeconds sets how long an init drift lasts, and a quarter of it is the
    /// window in which a new turn restarts one.
    /// </summary>
    public bool InitDriftingEnabled = true;

    /// <summary>
    /// Starting multiplier on the turn rate during an init drift, lerped up to 1 over
    /// InitDriftingLenghtInSeconds.
    /// </summary>
    [Range(0f, 1f)]
    public float InitDriftInitialSpeed = 0.5f;

    /// <summary>
    /// Multiplier used when steering against the current angle's sign. With 2 and TurningSpeed 20,
    /// reversing runs at 40°/s instead of 20°/s.
    /// </summary>
    public float OppositeFactor = 2.0f;
    /// <summary>
    /// Below this absolute angle the car drives straight, and when straightening the angle snaps to
    /// zero.
    /// </summary>
    public float MinAngleRequiredToDrift = 1.0f;
    /// <summary>
    /// Rotation boost reached at MaxRadius, lerped down from 1 at MinRadius.
    /// </summary>
    public float RadiusBoost = 2.0f;
    /// <summary>
    /// Signed steering angle in degrees: left input makes it positive, right input negative.
    /// </summary>
    private float angle = 0.0f;
    /// <summary>
    /// Center of the current drift circle. It is null while driving straight and is cleared when
    /// the angle changes sign, so a new center is placed on the other side.
    /// </summary>
    private Vector3? driftCircleCenter = null;
    private float initDriftingTimer = 0;   //初期ドリフトに使うタイマー

    /// <summary>
    /// Radius at the start of an init drift, lerped toward MinRadius over its length.
    /// </summary>
    public float InitDriftingRadius = 0;


    /// <summary>
    /// Times 60 gives the tilt rate in degrees per second: 1 gives 60°/s, so reaching MaxBodyTilt
    /// 10 takes about 1/6 s.
    /// </summary>
    private float CarBodyTiltRate = 1.0f;
    /// <summary>
    /// Degrees per frame for the front-wheel steer angle. It is not scaled by deltaTime, so the
    /// sweep speed follows the frame rate.
    /// </summary>
    private float frontWheelAngleChangeSpeed = 3.0f;
    private float frontWheelAngleMax = 35f;
    private float frontWheelsAngle;

    /// <summary>
    /// Seconds over which successSpeedScale falls from 1 to 0 after a success state begins.
    /// </summary>
    public float TimeToMoveAfterSuccess = 1f;
    /// <summary>
    /// Multiplies DeltaTime × TurningSpeed to give the largest radius change allowed per frame
    /// while the radius catches up.
    /// </summary>
    public float tee = 0.5f;

    /// <summary>
    /// successBehaviourStarted latches the steering direction once per success.
    /// successCelebrationStarted, once set, stops all further moving and turning.
    /// </summary>
    private bool successBehaviourStarted;
    private bool turnLeftAfterSuccess;
    private float successTimer;
    private bool successCelebrationStarted;

    private float DeltaTime {
        get {
            return Time.deltaTime;
        }
    }


    /// <summary>
    /// On first access, caches the transform and seeds mPosition, mForward and mRotation from it.
    /// Awake reads this property so the caches are filled before Update runs.
    /// </summary>
    private Transform ThisTransform {
        get {
            if (mThisTransform == null) {
                mThisTransform = transform;
                mPosition = transform.position;
                mForward = transform.forward;
                mRotation = transform.forward;
            }
            return mThisTransform;
        }
    }

    /// <summary>
    /// The getter returns the cached value, and the setter moves the transform and the cache
    /// together.
    /// </summary>
    private Vector3 Position {
        get {
            return mPosition;
        }
        set {
            ThisTransform.position = value;
            mPosition = value;
        }
    }

    /// <summary>
    /// Direction of travel, kept apart from the facing set through Rotation, which is Forward
    /// turned by angle. A zero vector is refilled from the transform.
    /// </summary>
    private Vector3 Forward {
        get {
            if (mForward == Vector3.zero) {
                mForward = ThisTransform.forward;
            }

            return mForward;
        }
        set {
            mForward = value;
        }
    }

    /// <summary>
    /// Reading this property changes state: each read raises mSpeed by one acceleration step toward
    /// MaxSpeed, or pins it to SpeedFactorAfterDrift × MaxSpeed while A or D is down. From rest at
    /// 60 fps with the defaults, one read gives 15 × (1/60) / 0.5 = 0.5. Update reads it once per
    /// frame, and the wheel-spin helpers use mSpeed directly.
    /// </summary>
    private float Speed {
        get {
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.D)) {
                mSpeed = SpeedFactorAfterDrift * MaxSpeed;
            } else {
                mSpeed = Mathf.Min(MaxSpeed, mSpeed + MaxSpeed * DeltaTime / AcclerationTimeToMaxSpeed);
            }

            return mSpeed;
        }
    }

    /// <summary>
    /// The setter writes the transform's facing and logs an error whenever the new facing is more
    /// than 55° from the current one.
    /// </summary>
    private Vector3 Rotation {
        get {
            if (mRotation == Vector3.zero) {
                mRotation = ThisTransform.forward;
            }

            return mRotation;
        }
        set {
            mRotation = value;

            if (Vector3.Angle(ThisTransform.forward, value) > 55.0f) {
                Debug.LogError("???");
            }

            ThisTransform.forward = value;
        }
    }

    /// <summary>
    /// Key for the stored car level in LocalDataManager. Indices below 12 also get a skid width
    /// that grows with level.
    /// </summary>
    public int myCarIndex;
    public GameObject carFire;
    /// <summary>
    /// Last steering state that Update acted on. UpdateBodyTilt reads it before Update changes it
    /// for the frame.
    /// </summary>
    private InputState prevState = InputState.None;


    /// <summary>
    /// Scale saved before the upgrade shake so the coroutine can restore it.
    /// </summary>
    private Vector3 carOrigScale;



    private IEnumerator upgradecoroutine;
    public GameObject[] upgradeLevels;


    // Use this for initialization
    void Start() {
        // Applies the stored level, with negatives clamped to 0. Level 0 turns every upgradeLevels
        // entry off, because no index equals −1.
        int carLevel = LocalDataManager.Instance.GetCarLevel(myCarIndex);
        if (carLevel < 0) {
            carLevel = 0;
        }
        SetCarUpgrade(carLevel);


        // Gallery cars skip wheel lookup and skid setup. For the others, for example level 2 on
        // car 5, the mark width is 0.3 + 2 × 0.05 = 0.4.
        if (!amIGalleryCar) {
            if (Wheels != null) {
                MonsterWheels = new Transform[Wheels.Length];
                for (int i = 0; i < Wheels.Length; i++) {
                    MonsterWheels[i] = Wheels[i].Find("MonsterWheel");
                }
            }

            if (skid) {
                if (myCarIndex < 12) {
                    skid.MARK_WIDTH = 0.3f + carLevel * 0.05f;
                } else {
                    skid.MARK_WIDTH = 0.8f;
                }
            }
        }


    }


    void Awake() {
        // Reading ThisTransform fills the position and direction caches. Reading Speed runs one
        // acceleration step, so mSpeed starts non-zero.
        Transform _ = ThisTransform;
        float __ = Speed;

        skid = SkidMarks.Instance;
        // One skid slot per wheel, starting at −1, so this needs Wheels assigned before Awake
        // runs.
        lastSkid = new int[Wheels.Length];

        for (int i = 0; i < Wheels.Length; ++i) {
            lastSkid[i] = -1;
        }

        // Collects every object tagged tiresmoke in the scene, not only this car's children.
        TireSmokers = GameObject.FindGameObjectsWithTag("tiresmoke");
    }

    public void StartUpgradeAnimationAndUpgradeCar() {


        // The scale is saved before the shake starts so the coroutine can put it back after
        // stopping it.
        carOrigScale = gameObject.transform.localScale;

        Hashtable args = new Hashtable();
        args.Add("amount", new Vector3(0.15f, 0.15f, 0.15f));
        args.Add("time", 2.5f);
        args.Add("loopType", "loop");

        // The looping shake runs until the coroutine, started below with the same 2.5 s wait,
        // stops it.
        iTween.ShakeScale(gameObject, args);


        if (upgradeFocusEffectPrefab != null) {
            upgradeFocusEffect = Instantiate(upgradeFocusEffectPrefab, transform.position, transform.rotation);
            upgradeFocusEffect.transform.parent = transform;
        }


        if (upgradedDoneEffectPrefab != null) {
            GameObject upgradedEffect = Instantiate(upgradedDoneEffectPrefab, transform.position, transform.rotation);
            upgradedEffect.transform.parent = transform;
        }


        if (upgradedSmokeEffectPrefab != null) {
            GameObject upgradedSmokeEffect = Instantiate(upgradedSmokeEffectPrefab, transform.position, transform.rotation);
            upgradedSmokeEffect.transform.parent = transform;
            // The smoke instance is turned −90° about x after parenting.
            upgradedSmokeEffect.transform.localEulerAngles = new Vector3(-90, 0, 0);
        }


        upgradecoroutine = upgradeTheCarForRealCoroutine(2.5f);

        StartCoroutine(upgradecoroutine);

    }

    /// <summary>
    /// After waitTime, stops iTween animation, restores the saved scale, and then increments,
    /// stores and applies the global upgrade status in that order. The celebration stand effect
    /// starts last.
    /// </summary>
    IEnumerator upgradeTheCarForRealCoroutine(float waitTime) {


        yield return new WaitForSeconds(waitTime);


        iTween.Stop();
        this.gameObject.transform.localScale = carOrigScale;  //ちゃんとリセット

        GameData.data.currentCarUpgradeStatus++;
        LocalDataManager.Instance.SetCarLevel(myCarIndex, GameData.data.currentCarUpgradeStatus);

        SetCarUpgrade(GameData.data.currentCarUpgradeStatus);

        GameData.data.LaunchCarUpgradedCelebrationStandEffect();
    }

    /// <summary>
    /// Turns on only the upgradeLevels entry at index upgradeLevel − 1 and turns off all the rest.
    /// Level 0, or a level past the array, leaves every entry off. For the active entry, CarBody
    /// takes the pose of its CarFramePosition child. FrontWheels entries are replaced by its
    /// FrontLeft and FrontRight children, so later steering turns those.
    /// </summary>
    public void SetCarUpgrade(int upgradeLevel) {

        //turn off every upgradeLevels
        if (upgradeLevels != null) {
            for (int i = 0; i < upgradeLevels.Length; i++) {
                if (i == upgradeLevel - 1) {
                    upgradeLevels[i].SetActive(true);

                    Transform framePos = upgradeLevels[i].transform.Find("CarFramePosition");
                    if (framePos != null) {
                        CarBody.transform.localPosition = framePos.localPosition;
                        CarBody.transform.localEulerAngles = framePos.localEulerAngles;
                    }

                    Transform rightside = upgradeLevels[i].transform.Find("FrontRight");
                    if (rightside != null) {
                        if (FrontWheels != null) {
                            if (FrontWheels.Length >= 2) {
                                FrontWheels[1] = rightside;
                            }
                        }
                    }

                    Transform leftside = upgradeLevels[i].transform.Find("FrontLeft");
                    if (leftside != null) {
                        if (FrontWheels != null) {
                            FrontWheels[0] = leftside;
                        }
                    }

                } else {
                    upgradeLevels[i].SetActive(false);
                }
            }
        }

    }

    public void SetCarUpgradeAccordingToValueIfNotCorrect() {

        // Re-applies the stored level only when it is between 1 and upgradeLevels.Length and its
        // entry is inactive. Otherwise nothing changes.
        int carLevel = LocalDataManager.Instance.GetCarLevel(myCarIndex);
        // As in SetCarUpgrade, level n is shown by the entry at index n − 1.
        print("correctlevel " + carLevel);

        if (upgradeLevels != null) {
            if (upgradeLevels.Length >= carLevel) {
                if (carLevel >= 1) {
                    if (upgradeLevels[carLevel - 1].activeSelf == false) {
                        SetCarUpgrade(carLevel);
                    }
                }
            }
        }


    }


    /// <summary>
    /// The axis for the roll depends on the body's local yaw, within 0.1°. Near 90° the roll goes
    /// on x, negated; near 180° it goes on z, negated; any other yaw uses z unchanged.
    /// </summary>
    private void ChangeBodyTilt(float aCurrentBodyTilt) {
        if (CarBody != null) {

            //for new car setting

            float angleMarginError = 0.1f;


            if (System.Math.Abs(CarBody.localEulerAngles.y - 90f) < angleMarginError) {
                CarBody.localEulerAngles = new Vector3(-aCurrentBodyTilt, CarBody.localEulerAngles.y, CarBody.localEulerAngles.z);
            } else if (System.Math.Abs(CarBody.localEulerAngles.y - 180f) < angleMarginError) {
                CarBody.localEulerAngles = new Vector3(CarBody.localEulerAngles.x, CarBody.localEulerAngles.y, -aCurrentBodyTilt);
            } else {
                CarBody.localEulerAngles = new Vector3(CarBody.localEulerAngles.x, CarBody.localEulerAngles.y, aCurrentBodyTilt);
            }

        }
    }

    /// <summary>
    /// Moves CurrentBodyTilt toward +MaxBodyTilt when turning left, toward −MaxBodyTilt when
    /// turning right, and otherwise toward 0, at CarBodyTiltRate × 60 °/s. It clamps so it does not
    /// overshoot and applies the roll only on frames where the value moves. At 60 fps with rate 1
    /// that is 1° per frame, so full tilt takes 10 frames.
    /// </summary>
    private void UpdateBodyTilt(bool turningleft, bool turningright) {

        //adjust the body tilt
        if (CarBody != null) {
            if (turningleft) {




                if (CurrentBodyTilt < MaxBodyTilt) {
                    CurrentBodyTilt += (CarBodyTiltRate * 60.0f) * Time.deltaTime;
                    if (CurrentBodyTilt > MaxBodyTilt) {
                        CurrentBodyTilt = MaxBodyTilt;
                    }
                    ChangeBodyTilt(CurrentBodyTilt);
                }
            } else if (turningright) {
                if (CurrentBodyTilt > -MaxBodyTilt) {
                    CurrentBodyTilt -= (CarBodyTiltRate * 60.0f) * Time.deltaTime;
                    if (CurrentBodyTilt < -MaxBodyTilt) {
                        CurrentBodyTilt = -MaxBodyTilt;
                    }
                    ChangeBodyTilt(CurrentBodyTilt);
                }
            } else {

                // The two checks that follow ease the tilt back to zero from either sign without
                // crossing it.
                if (CurrentBodyTilt < 0.0f) { //マイナスの時の初期値ズレス　元の方向に返って大きく
                    CurrentBodyTilt += (CarBodyTiltRate * 60.0f) * Time.deltaTime;
                    if (CurrentBodyTilt > 0.0f) {
                        CurrentBodyTilt = 0.0f;
                    }
                    ChangeBodyTilt(CurrentBodyTilt);
                }
                if (CurrentBodyTilt > 0.0f) { //プラスの時の初期値ズレス　元の方向に返って小さく
                    CurrentBodyTilt -= (CarBodyTiltRate * 60.0f) * Time.deltaTime;
                    if (CurrentBodyTilt < 0.0f) {
                        CurrentBodyTilt = 0.0f;
                    }
                    ChangeBodyTilt(CurrentBodyTilt);
                }
            }

        }

        if (FrontWheels != null) {
            for (int i = 0; i < FrontWheels.Length; i++) {
                // The shared angle advances once a frame, on the first wheel; the others follow it.
                if (i > 0) { FrontWheels[i].localEulerAngles = FrontWheels[0].localEulerAngles; continue; }

                // prevState is assigned later in Update, only outside the init-drift phase, so
                // these checks compare with the last state set there. On entering a turn, the
                // angle jumps to the opposite limit and sweeps across by
                // frontWheelAngleChangeSpeed per frame: 3° per frame covers −35° to 35° in about
                // 24 frames.
                if (turningleft) {
                    //intialise the turning of the front wheels to start from the right hand angle!

                    //frontwheelangle kaiten
                    if (prevState != InputState.TurningLeft) {
                        // The left sweep starts at −35° and climbs toward +35°.
                        frontWheelsAngle = -frontWheelAngleMax;

                    }

                    frontWheelsAngle += frontWheelAngleChangeSpeed;

                    if (frontWheelsAngle > frontWheelAngleMax) {
                        frontWheelsAngle = frontWheelAngleMax;
                    }

                    FrontWheels[i].localEulerAngles = new Vector3(0, frontWheelsAngle, 0);
                } else if (turningright) {

                    if (prevState != InputState.TurningRight) {
                        // The right sweep starts at +35° and falls toward −35°.
                        frontWheelsAngle = frontWheelAngleMax;
                    }
                    frontWheelsAngle -= frontWheelAngleChangeSpeed;
                    if (frontWheelsAngle < -frontWheelAngleMax) {
                        frontWheelsAngle = -frontWheelAngleMax;
                    }

                    FrontWheels[i].localEulerAngles = new Vector3(0, frontWheelsAngle, 0);

                } else {




                    // With no input, the angle steps back toward zero at the same per-frame rate
                    // and stops exactly at zero.
                    if (frontWheelsAngle > 0.0f) {
                        frontWheelsAngle -= frontWheelAngleChangeSpeed;
                        if (frontWheelsAngle < 0.0f) {
                            frontWheelsAngle = 0.0f;
                        }

                    } else if (frontWheelsAngle < 0.0f) {
                        frontWheelsAngle += frontWheelAngleChangeSpeed;
                        if (frontWheelsAngle > 0.0f) {
                            frontWheelsAngle = 0.0f;
                        }
                    }

                    FrontWheels[i].localEulerAngles = new Vector3(0, frontWheelsAngle, 0);
                }
            }
        }
    }

    /// <summary>
    /// Makes sure the wreck sequence runs only once per car, however many fatal hits arrive.
    /// </summary>
    bool carDestructionAlreadyHandled = false;
    /// <summary>
    /// Haptics are used only on Android and iPhone when enabled. The method then plays the crash
    /// sound, turns off every tire smoker and frees the body rigidbody with gravity and drag. A
    /// non-null collision adds an upward push of 200 at its first contact point; the fire path
    /// passes null and gets no push. Each wheel gets its own Rigidbody and BoxCollider, with mass
    /// 10, and even-indexed wheels are pushed left and odd ones right.
    /// </summary>
    public void DestroyCar(Collision collision) {
        if (!carDestructionAlreadyHandled) {
            carDestructionAlreadyHandled = true;

            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
                if (LocalDataManager.Instance.HapticOn) {
                    Taptic.Heavy();
                }
            }
            GameData.data.SoundController.PlayCrashSound();

            if (TireSmokers != null) {
                for (int i = 0; i < TireSmokers.Length; i++) {
                    TireSmokers[i].SetActive(false);
                }
            }

            if (CarBody != null) {
                Rigidbody rb = CarBody.GetComponent<Rigidbody>();
                rb.constraints = RigidbodyConstraints.None;
                rb.useGravity = true;
                rb.drag = 0.5f;
                rb.angularDrag = 1.5f;

                if (collision != null) {
                    rb.AddForceAtPosition(200 * Vector3.up, collision.GetContact(0).point);
                }


                Transform smokeObj = CarBody.Find("Smoke_FX");
                if (smokeObj != null) {
                    smokeObj.gameObject.SetActive(true);
                }

                for (int i = 0; i < Wheels.Length; i++) {

                    Transform wheelExp = Wheels[i].Find("WheelExplosion");

                    if (wheelExp != null) {
                        wheelExp.gameObject.SetActive(true);
                    }

                    Wheels[i].gameObject.AddComponent<Rigidbody>();
                    Wheels[i].gameObject.AddComponent<BoxCollider>();

                    Rigidbody wheelrd = Wheels[i].gameObject.GetComponent<Rigidbody>();

                    wheelrd.mass = 10;
                    wheelrd.constraints = RigidbodyConstraints.None;
                    wheelrd.collisionDetectionMode = CollisionDetectionMode.Continuous;
                    wheelrd.useGravity = true;
                    wheelrd.drag = 0.5f;
                    wheelrd.angularDrag = 1.5f;


                    if (i % 2 == 0) {
                        wheelrd.AddForce(Vector3.left);
                    } else {
                        wheelrd.AddForce(Vector3.right);
                    }

                }
            }

            // The GameOver state is set last, after the wreck has been set up.
            GameData.data.ChangeGameState(GameState.GameOver);
        }
    }

    /// <summary>
    /// The first call clones CarBody into doubleBody and hides the original; later calls reuse that
    /// clone. Every material on the clone's renderers gets a black _Color, then the Specular shader
    /// with a black _SpecColor and shininess 1. Renderer.materials gives per-renderer copies, so
    /// the hidden original keeps its own materials.
    /// </summary>
    public void SetShadersBlack() {


        if (CarBody != null) {
            if (doubleBody == null) {
                doubleBody = Instantiate(CarBody.gameObject);
                doubleBody.transform.parent = (CarBody.parent);
                doubleBody.transform.position = CarBody.position;
                doubleBody.transform.rotation = CarBody.rotation;
                doubleBody.transform.localScale = CarBody.localScale;


                CarBody.gameObject.SetActive(false);

            }

            Renderer[] children;
            children = doubleBody.GetComponentsInChildren<Renderer>();

            if (children != null) {
                for (int j = 0; j < children.Length; j++) {
                    Material[] mats = children[j].materials;
                    for (int i = 0; i < mats.Length; i++) {
                        mats[i].shader = Shader.Find("_Color");
                        mats[i].SetColor("_Color", Color.black);
                        mats[i].shader = Shader.Find("Specular");
                        mats[i].SetColor("_SpecColor", Color.black);
                        mats[i].SetFloat("_Shininess", 1f);
                    }
                }
            }

        }
    }

    private GameObject doubleBody;

    /// <summary>
    /// Destroys the clone and shows the original body again. A destroyed Unity object compares
    /// equal to null, so the next SetShadersBlack makes a fresh clone.
    /// </summary>
    public void SetOriginalColors() {

        if (CarBody != null) {
            doubleBody.SetActive(false);
            Destroy(doubleBody);
            CarBody.gameObject.SetActive(true);
        }
    }

    public bool amIOnFire = false;
    /// <summary>
    /// All three tags are ignored during Success and StageSuccess. deadly sets health to zero and
    /// wrecks the car. explodingbarrel sets the fire flag that Update drains each frame and shows
    /// carFire. cone takes 0.05 health, so from 0.1 two cones reach zero, and health is clamped at
    /// zero before the wreck.
    /// </summary>
    public void CollideWithTag(string tag, Collision collision) {
        if (tag == "deadly") {
            if ((GameData.data.gameState == GameState.Success) || (GameData.data.gameState == GameState.StageSuccess)) {
            } else {
                GameData.data.carHealth = 0.0f;
                DestroyCar(collision);
            }
        } else if (tag == "explodingbarrel") {
            if ((GameData.data.gameState == GameState.Success) || (GameData.data.gameState == GameState.StageSuccess)) {
            } else {
                amIOnFire = true;
                if (carFire != null) {
                    if (!carFire.activeSelf) {
                        carFire.SetActive(true);
                    }
                }
            }
        } else if (tag == "cone") {
            if ((GameData.data.gameState == GameState.Success) || (GameData.data.gameState == GameState.StageSuccess)) {
            } else {
                GameData.data.carHealth -= 0.05f;
                if (GameData.data.carHealth <= 0.0f) {
                    GameData.data.carHealth = 0.0f;
                    DestroyCar(collision);
                }

                GameData.data.SoundController.PlayCarhitConeSound();
            }
        }
    }



    private float keyDownTimer;
    /// <summary>
    /// Adds deltaTime on every frame the car moves. Nothing in this class resets it, so the checks
    /// driftTimer &lt; InitDriftingLenghtInSeconds × 0.25 and driftTimer &lt; 1 can only hold early
    /// in a run.
    /// </summary>
    private float driftTimer = 0;



    /// <summary>
    /// A gallery car only manages tire smokers in Update: it never drives, spins monster wheels or
    /// sets its skid width.
    /// </summary>
    public bool amIGalleryCar = false;

    private Transform trololo;


    /// <summary>
    /// Turns every tire smoker off outside Playing or for a gallery car. While Playing with health
    /// above zero, it turns them all on.
    /// </summary>
    private void SetTireSmokers() {
        if (GameData.data.gameState != GameState.Playing || amIGalleryCar) {
            if (TireSmokers != null) {
                for (int i = 0; i < TireSmokers.Length; i++) {
                    if (TireSmokers[i].activeSelf) {
                        TireSmokers[i].SetActive(false);
                    }
                }
            }
        } else {
            if (GameData.data.carHealth > 0.0f && (GameData.data.gameState == GameState.Playing)) {
                if (TireSmokers != null) {
                    for (int i = 0; i < TireSmokers.Length; i++) {
                        if (!TireSmokers[i].activeSelf) {
                            TireSmokers[i].SetActive(true);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Spins each monster wheel about z by 3 × mSpeed degrees per frame. Wheels with local x below
    /// zero spin the other way so both sides roll alike. Returns true if any wheel was spun.
    /// </summary>
    private bool UpdateMonsterWheelTurning() {
        bool activeWheels = false;

        if (MonsterWheels != null) {
            if (GameData.data.gameState == GameState.Playing) {
                for (int i = 0; i < MonsterWheels.Length; i++) {
                    if (MonsterWheels[i] != null) {
                        float spinSpeedSign = 3.0f;
                        if (MonsterWheels[i].localPosition.x < 0.0f) {
                            spinSpeedSign = -3.0f;
                        }
                        MonsterWheels[i].localEulerAngles = new Vector3(MonsterWheels[i].localEulerAngles.x, MonsterWheels[i].localEulerAngles.y, MonsterWheels[i].localEulerAngles.z + (spinSpeedSign * mSpeed));
                        activeWheels = true;
                    }
                }
            }
        }

        return activeWheels;
    }

    /// <summary>
    /// Rolls each wheel about x by mSpeed degrees per frame.
    /// </summary>
    private void UpdateNormalWheelTurning() {
        if (Wheels != null) {
            for (int i = 0; i < Wheels.Length; i++) {
                if (Wheels[i] != null) {
                    Wheels[i].localEulerAngles = new Vector3(Wheels[i].localEulerAngles.x + mSpeed, Wheels[i].localEulerAngles.y, Wheels[i].localEulerAngles.z);
                }
            }


        }
    }

    /// <summary>
    /// Per-wheel smoothed skid positions, allocated on the first DrawSkidMarks call with
    /// BetterSkidmarkTest on.
    /// </summary>
    Vector3[] lastPositions;

    void Update() {


        if (amIGalleryCar) {
            SetTireSmokers();
        } else {

            if (GameData.data != null) {
                if (GameData.data.currentCar == gameObject) {
                    SetTireSmokers();


                    bool turningleft = GameData.data.IsTurningLeft();
                    bool turningright = GameData.data.IsTurningRight();


                    // A turn input starts the game from ReadyToPlay and readies it from Starting.
                    // Starting the game also clears the latched success behaviour.
                    if ((turningleft || turningright) && GameData.data.gameState == GameState.ReadyToPlay) {
                        GameData.data.StartTheGame();
                        successBehaviourStarted = false;
                    }

                    if ((turningleft || turningright) && GameData.data.gameState == GameState.Starting) {
                        GameData.data.ReadyTheGame();
                    }


                    // The car moves only while health is above zero and the state is Playing,
                    // Success, or StageSuccess with the loaded stage complete.
                    if (GameData.data.carHealth > 0.0f) {
                        if ((GameData.data.gameState == GameState.Playing) || (GameData.data.gameState == GameState.Success) ||
                                    ((GameData.data.gameState == GameState.StageSuccess) && GameData.data.IsLoadedStageComplete())) {

                            Transform _ = ThisTransform;
                            float speed = Speed;


                            UpdateMonsterWheelTurning();

                            // Fire drains 0.001 health per frame, so the rate follows the frame
                            // rate: about 0.06 per second at 60 fps.
                            if (amIOnFire && GameData.data.gameState == GameState.Playing) {
                                GameData.data.carHealth -= 0.001f;
                                if (GameData.data.carHealth <= 0.0f) {
                                    GameData.data.carHealth = 0.0f;
                                    DestroyCar(null);
                                }
                            }

                            keyDownTimer += DeltaTime;
                            driftTimer += DeltaTime;


                            UpdateBodyTilt(turningleft, turningright);


                            // In a success state, steering is locked to the side held on its first
                            // frame: left if left was held, otherwise right. successSpeedScale
                            // then falls from 1 to 0 over TimeToMoveAfterSuccess. With 1 s it
                            // reaches 0.1 at 0.9 s. In Success only, that launches the celebration
                            // and stops all further movement.
                            float successSpeedScale = 1f;
                            if ((GameData.data.gameState == GameState.Success) || (GameData.data.gameState == GameState.StageSuccess)) {
                                if (!successBehaviourStarted) {
                                    successBehaviourStarted = true;
                                    successTimer = 0f;
                                    turnLeftAfterSuccess = turningleft;
                                }

                                successTimer += DeltaTime;

                                turningleft = turnLeftAfterSuccess;
                                turningright = !turnLeftAfterSuccess;

                                successSpeedScale = 1f - Mathf.Clamp01(successTimer / TimeToMoveAfterSuccess);

                                if (!successCelebrationStarted && GameData.data.gameState == GameState.Success && successSpeedScale <= 0.1f) {
                                    successCelebrationStarted = true;
                                    GameData.data.LaunchCarCelebration();
                                }
                            }

                            bool activateSkid = false;
                            float lastAngle = angle;	//since initial drift changes rotation.. which may shoot timer off the charts.
                            // A turn within the first quarter of InitDriftingLenghtInSeconds
                            // re-arms the init drift, with the timer at three times driftTimer.
                            // With a 3 s length, a turn at 0.5 s sets the timer to 1.5 s, leaving
                            // 1.5 s of init drift.
                            if (!doingInitDrifting && driftTimer < InitDriftingLenghtInSeconds * 0.25f && (turningleft || turningright)) {
                                initDriftingTimer = driftTimer * 3f;
                                doingInitDrifting = true;
                                initDriftDirection = InputState.None;
                            }

                            // The init drift ends when it is disabled, when no turn is held on its
                            // first frame, when the held direction is released or switched, or
                            // when its timer reaches the full length.
                            if (doingInitDrifting) {
                                if (!InitDriftingEnabled) {
                                    doingInitDrifting = false;
                                }

                                initDriftingTimer += DeltaTime;

                                if (initDriftDirection == InputState.None) {
                                    if (turningleft) {
                                        initDriftDirection = InputState.TurningLeft;
                                    } else if (turningright) {
                                        initDriftDirection = InputState.TurningRight;
                                    } else {
                                        doingInitDrifting = false;
                                    }
                                } else if (initDriftDirection == InputState.TurningLeft) {
                                    if (!turningleft) {
                                        doingInitDrifting = false;
                                    }
                                } else if (initDriftDirection == InputState.TurningRight) {
                                    if (!turningright) {
                                        doingInitDrifting = false;
                                    }
                                }

                                if (initDriftingTimer >= InitDriftingLenghtInSeconds) {
                                    doingInitDrifting = false;
                                }
                            }

                            float radius = 0f;
                            // During an init drift the angle grows at Lerp(InitDriftInitialSpeed,
                            // 1, t) × TurningSpeed °/s. With 0.5 and 20 that is 10°/s at the start
                            // and 20°/s at the end, while the radius slides from
                            // InitDriftingRadius to MinRadius.
                            if (doingInitDrifting) {
                                float lerpScale = Mathf.Clamp01(initDriftingTimer / InitDriftingLenghtInSeconds);

                                if (turningleft) {
                                    angle = Mathf.Min(MaxAngle, angle + Mathf.Lerp(InitDriftInitialSpeed, 1f, lerpScale) * DeltaTime * TurningSpeed);
                                } else {
                                    angle = Mathf.Max(-MaxAngle, angle - Mathf.Lerp(InitDriftInitialSpeed, 1f, lerpScale) * DeltaTime * TurningSpeed);
                                }

                                radius = Mathf.Lerp(InitDriftingRadius, MinRadius, lerpScale);
                            } else if (turningleft) {
                                // Entering a turn from another state requests the skid sound and
                                // records the new state.
                                if (prevState != InputState.TurningLeft) {
                                    activateSkid = true;
                                    keyDownTimer = 0.0f;
                                    prevState = InputState.TurningLeft;
                                }

                                // Steering back across zero uses OppositeFactor. For example, at
                                // angle −5 with left held and factor 2, the angle climbs at 40°/s
                                // until it passes zero.
                                float oppositeFactor = angle < 0.0f ? OppositeFactor : 1.0f;
                                angle = Mathf.Min(MaxAngle, angle + oppositeFactor * DeltaTime * TurningSpeed);
                            } else if (turningright) {
                                if (prevState != InputState.TurningRight) {
                                    activateSkid = true;
                                    keyDownTimer = 0.0f;
                                    prevState = InputState.TurningRight;
                                }

                                float oppositeFactor = angle > 0.0f ? OppositeFactor : 1.0f;
                                angle = Mathf.Max(-MaxAngle, angle - oppositeFactor * DeltaTime * TurningSpeed);
                            } else {
                                // On release, the skid sound stops and the low-gas engine sound
                                // plays, except in success states.
                                if (prevState != InputState.None) {
                                    if (GameData.data.gameState != GameState.Success && GameData.data.gameState != GameState.StageSuccess) {
                                        GameData.data.SoundController.StopSkidSound();
                                        GameData.data.SoundController.PlayEngineLowGasSound(0);
                                    }
                                    keyDownTimer = 0.0f;
                                    prevState = InputState.None;
                                }

                                // Steps the angle toward zero by StraighteningSpeed × deltaTime
                                // without crossing it. With 100 at 60 fps that is about 1.67° per
                                // frame.
                                if (angle < 0.0f) {
                                    angle += Mathf.Min(-angle, DeltaTime * StraighteningSpeed);
                                } else {
                                    angle -= Mathf.Min(angle, DeltaTime * StraighteningSpeed);
                                }

                                // Once inside the dead zone, the car goes straight and the circle
                                // is dropped.
                                if (Mathf.Abs(angle) < MinAngleRequiredToDrift) {
                                    angle = 0.0f;
                                    driftCircleCenter = null;
                                }

                            }

                            // The skid and engine sounds start only on the frame a turn begins
                            // outside the init drift, and not in success states.
                            if (activateSkid) {
                                if (GameData.data.gameState != GameState.Success && GameData.data.gameState != GameState.StageSuccess) {
                                    GameData.data.SoundController.PlaySkidSound();
                                    GameData.data.SoundController.PlayEngineSound(0);
                                }
                            }

                            // When Helpers.IsSameSign reports that the angle's sign changed this
                            // frame, the old center is discarded.
                            if (!Helpers.IsSameSign(angle, lastAngle)) {
                                driftCircleCenter = null;
                            }

                            float angleSign = Mathf.Sign(angle);

                            if (Mathf.Abs(angle) > MinAngleRequiredToDrift) {
                                Color circleLineColor = Color.yellow;


                                // With an existing center, the radius is recomputed and the center
                                // slides along the line from the car to the old center until it is
                                // radius away.
                                if (driftCircleCenter != null) {
                                    //radius lerping
                                    float normalizedAngle = Mathf.Abs(angle) / MaxAngle;

                                    // During an init drift, radius keeps the value set above.
                                    if (!doingInitDrifting) {
                                        float maxRadiusChange = DeltaTime * TurningSpeed * tee;
                                        float currentRadius = Vector3.Distance(driftCircleCenter.Value, Position);
                                        float defaultRadius = Mathf.Lerp(MaxRadius, MinRadius, normalizedAngle);
                                        // Early in a run with init drift enabled, a gap over 4
                                        // between the actual and target radius closes by at most
                                        // maxRadiusChange per frame. With TurningSpeed 20, tee 0.5
                                        // and 1/60 s, that is about 0.167 per frame, and the debug
                                        // line turns red.
                                        if (InitDriftingEnabled && Mathf.Abs(defaultRadius - currentRadius) > 4f && driftTimer < 1f) {
                                            radius = currentRadius + Mathf.Sign(defaultRadius - currentRadius) * maxRadiusChange;
                                            circleLineColor = Color.red;
                                        } else {
                                            radius = defaultRadius;
                                        }
                                    }

                                    Vector3 radiusDirection = driftCircleCenter.Value - Position;
                                    driftCircleCenter = Position + radiusDirection.normalized * radius;
                                } else {
                                    // A new center is placed radius away from the car, along
                                    // Forward rotated by angleSign × 90° through Helpers.Rotate.
                                    float normalizedAngle = Mathf.Abs(angle) / MaxAngle;
                                    if (!doingInitDrifting) {
                                        radius = Mathf.Lerp(MaxRadius, MinRadius, normalizedAngle);
                                    }

                                    driftCircleCenter = Position + Helpers.Rotate(Forward, angleSign * 90.0f) * radius;
                                }

                                if (DrawDebug) {
                                    DrawCircle(driftCircleCenter.Value, radius);
                                }

                                // The boost grows from 1 at MinRadius to RadiusBoost at MaxRadius.
                                // With radius 52 in 4..100 and RadiusBoost 2 it is 1.5.
                                float radiusBoost = Mathf.Lerp(1.0f, RadiusBoost, Mathf.Clamp01((radius - MinRadius) / (MaxRadius - MinRadius)));
                                //normal is from 1 to 2
                                if (doingInitDrifting) {
                                    // During an init drift the boost instead rises from 0.2 to 1
                                    // over its length.
                                    radiusBoost = Mathf.Lerp(0.2f, 1.0f, Mathf.Clamp01(initDriftingTimer / InitDriftingLenghtInSeconds));
                                }
                                // Step passed to RotateAroundPivot, inversely proportional to
                                // radius. For example, 1.5 × 1 × 100 × (1/60) / 52 ≈ 0.048.
                                float rotatingSpeedFactor = radiusBoost * successSpeedScale * RotatingSpeed * Time.deltaTime / radius;

                                if (DrawDebug) {
                                    Debug.DrawRay(Position, Forward, Color.blue, 5f);
                                    Debug.DrawLine(Position, driftCircleCenter.Value, circleLineColor, 5f);
                                }

                                if (!successCelebrationStarted) {
                                    // After stepping around the pivot, Forward is rebuilt as the
                                    // tangent: the direction to the center turned by −angleSign ×
                                    // 90°.
                                    Position = Helpers.RotateAroundPivot(Position, driftCircleCenter.Value, angleSign * rotatingSpeedFactor);
                                    Forward = Helpers.Rotate((driftCircleCenter.Value - Position).normalized, -angleSign * 90f);
                                }
                            } else {
                                if (!successCelebrationStarted) {
                                    // Straight driving advances the car by speed × deltaTime along
                                    // Forward.
                                    Position = Position + Forward.normalized * speed * DeltaTime;
                                }
                            }

                            if (!successCelebrationStarted) {
                                // The body faces Forward turned by angle, so the car points into
                                // the drift while travelling along the tangent.
                                Rotation = Helpers.Rotate(Forward, angle);
                            }


                            //スキッド
                            //SKIDMARCK

                            DrawSkidMarks();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws the circle in the scene view as 100 straight segments of 3.6° each, around position.
    /// </summary>
    private void DrawCircle(Vector3 position, float radius) {
        int iterations = 100;
        Vector3 radiusDirection = radius * Vector3.forward;

        for (int i = 0; i < iterations; i++) {
            Vector3 currentPoint = Helpers.Rotate(radiusDirection, ((float)i / iterations) * 360.0f);
            Vector3 nextPoint = Helpers.Rotate(radiusDirection, (float)(i + 1) / iterations * 360.0f);
            Debug.DrawLine(position + currentPoint, position + nextPoint);
        }
    }


    /// <summary>
    /// BetterSkidmarkTest eases each skid point toward its wheel. SkidmarkLerpingSpeed 10 at 60 fps
    /// covers about a sixth of the gap per frame.
    /// </summary>
    public bool BetterSkidmarkTest = false;
    public float SkidmarkLerpingSpeed = 10.0f;

    /// <summary>
    /// For each wheel, adds a mark that continues from lastSkid[i] and stores the returned value
    /// for the next frame. Once the celebration stand has risen, every wheel's slot is reset to −1
    /// instead.
    /// </summary>
    private void DrawSkidMarks() {

        if (lastPositions == null && BetterSkidmarkTest) {
            lastPositions = new Vector3[Wheels.Length];

            for (int i = 0; i < Wheels.Length; ++i) {
                lastPositions[i] = Wheels[i].position;
            }
        }

        for (int i = 0; i < Wheels.Length; ++i) {
            if (!GameData.data.celebrationStandHasRisen) {
                Vector3 skidmarkPosition = Wheels[i].position;
                if (BetterSkidmarkTest) {
                    // The smoothed point lags the wheel, and DrawTempSkidmark gets both the
                    // smoothed point and the wheel's real position.
                    skidmarkPosition = Vector3.Lerp(lastPositions[i], Wheels[i].position, SkidmarkLerpingSpeed * Time.deltaTime);
                    skid.DrawTempSkidmark(i, skidmarkPosition, Wheels[i].position);
                    lastPositions[i] = skidmarkPosition;
                }

                lastSkid[i] = skid.AddSkidMark(skidmarkPosition, Vector3.up, 1.0f, lastSkid[i]);

            } else {
                lastSkid[i] = -1;
            }

        }

    }
}
