/*
 * Keeps one persistent game-wide state object that builds each level, splits it into stages,
 * spawns the player car and tracks coins until a stage or the whole level succeeds. Start runs a
 * staged loading coroutine. It reads saved progress from LocalDataManager, builds the level
 * (stages, then coin targets, then car), finds the UI, enters MainMenu, preloads garage preview
 * cars, starts the IronSource ad SDK and checks Firebase. Other scripts reach this object through
 * the static data field and drive play via ChangeGameState, CollectCoinInStage and the restart and
 * next-level methods. Ad SDK callbacks come back here to grant coins, upgrades or a stage restart.
 */
using System.Collections;
using Firebase;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The current value lives in gameState; ChangeGameState sets it, tells UIHandler and switches
/// engine sounds according to the new value.
/// </summary>
public enum GameState
{
    Garage,
    ReadyToPlay,
    Playing,
    ToBePlayed,
    ToBeEnd,
    Success,
    StageSuccess,
    Gameplay,
    GameOver,
    HUD,
    MainMenu,
    Starting
}

/// <summary>
/// ShowRewardedVideoAd turns three of these into ad placement names, and reqardedVideoAsked keeps
/// the last one requested.
/// </summary>
public enum RewardedPlacement
{
    RewardedCarUpgradeByCoins,
    RewardedCarUpgradeByAds,
    RewardedCoins,
    RewardedStageContinue,
    RewardedVoid,
    RewardedNone
}

public class GameData : MonoBehaviour
{
    public bool mVideoRecordingMode = false;
    public GameObject[] carPrefabs;
    public GameObject[] endlessLevelPrefabs;
    public GameObject currentCar;
    public GameObject OriginalCarTransform;
    public int currentCarIndex = 0;
    public int currentCarUpgradeStatus = 0; //0 is min, 5 = max

    public float carHealth = 1.0f;

    /// <summary>
    /// Read from outside through CarMaxUpgradeLevel().
    /// </summary>
    protected const int carMaxUpgradeLevel = 5;

    /// <summary>
    /// Looks up the price one slot past the number of opened cars and clamps to the last entry. For
    /// example, 2 open cars gives index 3 and a price of 750, while 4 or more open cars all give
    /// 1000.
    /// </summary>
    public static int GetNextCarPrice
    {
        get
        {
            int index = LocalDataManager.Instance.NumberOfCarsOpen + 1;
            if (index >= CarPrices.Length)
            {
                return CarPrices[CarPrices.Length - 1];
            }
            else
                return CarPrices[index];
        }
    }

    public static readonly int[] CarPrices = { 0, 250, 500, 750, 1000 };

    public bool isPressingRight;
    public bool isPressingLeft;
    /// <summary>
    /// Singleton set in Awake and kept across scene loads; ChangeGameState and the steering checks
    /// go through it rather than through this.
    /// </summary>
    public static GameData data;

    public int coins;

    public GameState gameState;

    public GameObject uiCanvas;
    public UIHandler uiHandler;
    private FadeOut fadeOutScript;

    /// <summary>
    /// Target is the number of active objects tagged "coin" when SetCoinTargets last ran; reaching
    /// it ends the stage in CollectCoinInStage.
    /// </summary>
    public int currentStageCoinTarget;
    public int collectedCoinsInStage;

    public UnityEngine.Audio.AudioMixerGroup sfxMixer;
    public UnityEngine.Audio.AudioMixerGroup musicMixer;

    public SoundController SoundController;

    /// <summary>
    /// Each entry is a prefab name loaded from Resources, indexed by currentLevel. Once
    /// currentLevel reaches the end of this list, CreateTheLevel uses endlessLevelPrefabs instead.
    /// </summary>
    public string[] levelNames = new string[]
    {
        "LevelCity_001",
        "LevelCity_002",
        "LevelCity_003",
        "LevelCity_004",
        "LevelCity_005",
        "LevelCity_006",
        "LevelCity_007",
        "LevelCity_008",
        "LevelCity_009",
        "LevelPort_001",
        "LevelPort_002",
        "LevelPort_003",
        "LevelCity_010",
        "LevelPort_004",
        "LevelDesert_001",
        "LevelGoldenGate_001",
        "LevelGoldenGate_002",
        "LevelCity_011",
        "LevelCity_015",
        "LevelPort_005",
        "LevelPort_006",
        "LevelPort_007",
        "LevelCity_012",
        "LevelCity_013",
        "LevelCity_014",
        "LevelCity_016",
        "LevelCity_017",
        "LevelCity_018",
        "LevelCity_019",
        "LevelCity_020",
        "LevelGoldenGate_003",
        "LevelGoldenGate_004",
        "LevelDesert_002",
        "LevelDesert_003",
        "LevelDesert_004",
        "LevelDesert_005",
        "LevelDesert_006",
        "LevelCity_021",
        "LevelCity_022",
        "LevelPort_008",
        "LevelPort_009",
        "LevelPort_010",
        "LevelGoldenGate_005",
        "LevelGoldenGate_006",
        "LevelGoldenGate_007",
        "LevelGoldenGate_008",
        "LevelGoldenGate_009",
        "LevelGoldenGate_010",
        "LevelDesert_007",
        "LevelDesert_008",
        "LevelDesert_009",
        "LevelDesert_010",
        "LevelCity_023",
        "LevelCity_024",
        "LevelCity_025",
        "LevelCity_026",
        "LevelPort_011",
        "LevelPort_012",
        "LevelPort_013",
        "LevelPort_014",
        "LevelPort_015",
        "LevelGoldenGate_011",
        "LevelGoldenGate_012",
        "LevelGoldenGate_013",
        "LevelGoldenGate_014",
        "LevelGoldenGate_015",
        "LevelCity_027",
        "LevelDesert_011",
        "LevelDesert_012",
        "LevelDesert_013",
        "LevelDesert_014",
        "LevelDesert_015",
        "LevelCity_028",
        "LevelCity_029",
        "LevelCity_030",
        "LevelCity_031",
        "LevelCity_032",
        "LevelDesert_016",
        "LevelDesert_017",
        "LevelDesert_018",
    };

    /// <summary>
    /// Zero-based; analytics reports it as currentLevel + 1, and IncreaseTheLevel saves it to
    /// LocalDataManager.
    /// </summary>
    public int currentLevel = 0;

    /// <summary>
    /// Index into currentStages; both stage-finding methods reset it to 0, and SetNextStage
    /// advances it.
    /// </summary>
    public int currentStage = 0;
    public GameObject[] currentStages;

    public GameObject celebrationStandPrefab;
    public bool celebrationStandHasRisen = false;

    public GameObject previewCarsObject;
    public GameObject[] carsForPreviews;
    public GameObject[] previewCarObjects;
    public const int NumberOfCars = 24;

    public Texture coinSpriteTextureInstance;

    /// <summary>
    /// Counts scaled seconds in Update, so it does not advance while Time.timeScale is 0.
    /// ShowInterstitialAd resets it whenever an interstitial is shown.
    /// </summary>
    public float AdShownTimer = 0.0f;
    public bool FirstTimeAdShown = false;

    //wait!
    private IEnumerator loadgamecoroutine;

    /// <summary>
    /// Stays false until the Firebase dependency check at the end of loading succeeds; every
    /// analytics call is skipped until then.
    /// </summary>
    public bool isFirebaseAvailable = false;

    /// <summary>
    /// Guards against subscribing the ad callbacks twice, because both OnEnable and the loading
    /// coroutine call RegisterToAdEvents.
    /// </summary>
    private bool areAdCallbacksEnabled;

    public RewardedPlacement reqardedVideoAsked = RewardedPlacement.RewardedNone;

    void Awake()
    {
        // The first instance becomes the singleton and survives scene changes.
        if (data == null)
        {
            DontDestroyOnLoad(gameObject);
            data = this;

        }
        else if (data != null)
        {
            // Any later copy destroys itself and returns before the frame rate and GUI setup
            // below, so that setup runs once.
            Destroy(gameObject);
            return;
        }

        Application.targetFrameRate = 60;

        var fpsRectX = Screen.width;
        var fpsRectY = Screen.height;

        fpsrect = new Rect(0, 0, fpsRectX, fpsRectY * 4 / 50);
        fpstextstyle = new GUIStyle();
        fpstextstyle.alignment = TextAnchor.UpperLeft;
        fpstextstyle.fontSize = fpsRectY * 2 / 50;
        fpstextstyle.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);

    }

    public void ChangeTheCar()
    {
        GameObject carPlaceholder;
        // Only does anything when an active object tagged "carmain" exists; the new car copies
        // that placeholder's position and rotation.
        carPlaceholder = GameObject.FindGameObjectWithTag("carmain");
        if (carPlaceholder != null)
        {
            Debug.Log("CreateTheCar enter 3");

            currentCar = GameObject.Instantiate(carPrefabs[currentCarIndex], carPlaceholder.transform.position, carPlaceholder.transform.rotation);
            carHealth = 1.0f;

            if (OriginalCarTransform != null)
            {
                Destroy(OriginalCarTransform);
            }

            // Saves the spawn pose in a fresh empty object, because the placeholder is destroyed
            // next; ResetTheCar respawns the car from this pose.
            OriginalCarTransform = new GameObject();
            OriginalCarTransform.transform.position = carPlaceholder.transform.position;
            OriginalCarTransform.transform.rotation = carPlaceholder.transform.rotation;

            Destroy(carPlaceholder);

            //We need to notify the camera and the collider about the new car object, or it won't follow it!
            CarController3 carcontroller = currentCar.GetComponent<CarController3>();

            var camera = Camera.main;
            if (camera != null)
            {
                CameraControl cc = camera.GetComponent<CameraControl>();
                if (cc != null)
                {
                    cc.Car = currentCar.transform;
                }

            }

            if (carcontroller != null && carcontroller.CarBody != null)
            {
                CarCollider cr = carcontroller.CarBody.GetComponent<CarCollider>();
                if (cr != null)
                {
                    cr.carController = carcontroller;
                }
            }

            Debug.Log("CreateTheCar enter 4");
        }
    }

    private void CreateTheCar()
    {
        Debug.Log("CreateTheCar enter");

        if (carPrefabs != null && carPrefabs.Length > 0)
        {
            Debug.Log("CreateTheCar enter 2");

            // Deactivating first removes the old car from play at once, since Destroy only takes
            // effect after the current frame.
            if (currentCar != null)
            {
                Debug.Log("CreateTheCar enter 3");

                currentCar.SetActive(false);
                Destroy(currentCar);
            }

            ChangeTheCar();
        }
    }

    public void SetNextStage()
    {
        if (currentStages != null)
        {
            // Does nothing on the last stage; finishing the last stage is handled in
            // CollectCoinInStage as Success.
            if (currentStage < currentStages.Length - 1) 
            {
                currentStage++;
                // Hiding the finished stage before recounting means SetCoinTargets only sees the
                // coins of the newly active stage, because tag searches return active objects
                // only.
                currentStages[currentStage - 1].SetActive(false);
                currentStages[currentStage].SetActive(true);

                SkidMarks skid = SkidMarks.Instance;
                if (skid != null)
                {
                    skid.ClearAllSkidmarks();
                }

                // Recount first, then respawn the car at the new stage's "carmain" placeholder.
                SetCoinTargets();
                CreateTheCar();
            }
        }
    }


    private void CreateTheLevel()
    {
        Debug.Log("CreateTheLevel enter");

        if (levelNames != null && levelNames.Length > 0)
        {
            Debug.Log("CreateTheLevel enter 2");

            GameObject oldLevel;
            // The existing level object tagged "level" marks where the new level goes and is
            // replaced by it; without one, nothing is built.
            oldLevel = GameObject.FindGameObjectWithTag("level");
            if (oldLevel != null)
            {
                Debug.Log("old level found");

                // Levels past the named list, or any level in video recording mode, come from the
                // endless prefabs.
                if (levelNames.Length <= currentLevel || mVideoRecordingMode == true)
                {
                    // The level index wraps over the endless prefabs; for example, level 83 with 6
                    // endless prefabs picks index 5.
                    int index = currentLevel % endlessLevelPrefabs.Length;
                    var newLevelObject = Instantiate(endlessLevelPrefabs[index], oldLevel.transform.position, oldLevel.transform.rotation);
                    if (newLevelObject != null)
                    {
                        Debug.Log("new level instantiation successful");
                        newLevelObject.transform.parent = oldLevel.transform.parent;
                        // Deactivating the old level before its deferred Destroy keeps its stages,
                        // coins and car placeholder out of the tag searches that follow in this
                        // same frame.
                        oldLevel.SetActive(false);
                        Destroy(oldLevel);

                        // Order matters: stages must be chosen and the spare ones hidden before
                        // coins are counted, and the car comes last so it finds the new level's
                        // placeholder.
                        FindEternalStagesAndSetThem();

                        SetCoinTargets();
                        CreateTheCar();
                    }
                }
                else
                {
                    // Loads the prefab named by the current index; if loading or instantiating
                    // fails, the level below is used instead.
                    var levelResource = Resources.Load(levelNames[currentLevel], typeof(GameObject));
                    var newLevelObject = levelResource != null ? Instantiate(levelResource, oldLevel.transform.position, oldLevel.transform.rotation) as GameObject : null;
                    if (newLevelObject == null)
                    {
                        // Fallback to the first city level.
                        var backup = Resources.Load("LevelCity_001", typeof(GameObject));
                        newLevelObject = Instantiate(backup, oldLevel.transform.position, oldLevel.transform.rotation) as GameObject;
                    }

                    if (newLevelObject != null)
                    {
                        Debug.Log("new level instantiation successful");
                        newLevelObject.transform.parent = oldLevel.transform.parent;
                        oldLevel.SetActive(false);
                        Destroy(oldLevel);

                        FindNumberOfStagesAndSetThem();

                        SetCoinTargets();
                        CreateTheCar();
                    }
                }
            }
        }
    }


    private void FindEternalStagesAndSetThem()
    {
        int numberOfStages = 0;
        // Each tag can match several variant stage objects in an endless level; one variant per
        // stage slot is picked below.
        GameObject[] stage1s = GameObject.FindGameObjectsWithTag("stage1");
        GameObject[] stage2s = GameObject.FindGameObjectsWithTag("stage2");
        GameObject[] stage3s = GameObject.FindGameObjectsWithTag("stage3");
        GameObject[] stage4s = GameObject.FindGameObjectsWithTag("stage4");

        if (stage1s != null)
        {
            numberOfStages++;
        }
        if (stage2s != null)
        {
            numberOfStages++;
        }
        if (stage3s != null)
        {
            numberOfStages++;
        }
        if (stage4s != null)
        {
            numberOfStages++;
        }

        // Counts how many times the endless cycle has wrapped. For example, with 6 endless
        // prefabs, level 14 gives 2, and with 3 stage1 variants that selects variant 2.
        int incr = currentLevel / endlessLevelPrefabs.Length;

        int at1 = incr % stage1s.Length;
        int at2 = incr % stage2s.Length;
        int at3 = incr % stage3s.Length;
        int at4 = incr % stage4s.Length;

        for (int i = 0; i < numberOfStages; i++)
        {
            if (i == 0)
            {
                // On the first pass every variant of every stage is hidden, after the arrays above
                // were filled while they were still active.
                for (int x = 0; x < stage1s.Length; x++)
                    stage1s[x].SetActive(false);

                for (int x = 0; x < stage2s.Length; x++)
                    stage2s[x].SetActive(false);

                for (int x = 0; x < stage3s.Length; x++)
                    stage3s[x].SetActive(false);

                for (int x = 0; x < stage4s.Length; x++)
                    stage4s[x].SetActive(false);
            }
        }

        currentStages = new GameObject[numberOfStages];

        for (int i = 0; i < numberOfStages; i++)
        {
            if (i == 0)
            {
                // Only the chosen first-stage variant is shown; the chosen later variants stay
                // hidden until SetNextStage turns them on.
                currentStages[i] = stage1s[at1];
                currentStages[i].SetActive(true);
                currentStage = 0;
            }
            else if (i == 1)
            {
                currentStages[i] = stage2s[at2];
            }
            else if (i == 2)
            {
                currentStages[i] = stage3s[at3];
            }
            else if (i == 3)
            {
                currentStages[i] = stage4s[at4];
            }
        }
    }


    private void FindNumberOfStagesAndSetThem()
    {
        int numberOfStages = 0;
        // Looks up active objects by name, so it relies on the named level prefab calling its
        // stages exactly "stage1" to "stage4".
        var stage1 = GameObject.Find("stage1");
        var stage2 = GameObject.Find("stage2");
        var stage3 = GameObject.Find("stage3");
        var stage4 = GameObject.Find("stage4");

        if (stage1 != null)
        {
            numberOfStages++;
        }
        if (stage2 != null)
        {
            numberOfStages++;
        }
        if (stage3 != null)
        {
            numberOfStages++;
        }
        if (stage4 != null)
        {
            numberOfStages++;
        }

        // Slots are filled in name order from stage1 up to the count found, so the level is
        // expected to hold a run of stages starting at stage1.
        currentStages = new GameObject[numberOfStages];

        for (int i = 0; i < numberOfStages; i++)
        {
            if (i == 0)
            {
                currentStages[i] = stage1;
                currentStage = 0;
            }
            else if (i == 1)
            {
                currentStages[i] = stage2;
                // Later stages are hidden so only stage1's coins count and only its placeholder is
                // visible.
                currentStages[i].SetActive(false);
            }
            else if (i == 2)
            {
                currentStages[i] = stage3;
                currentStages[i].SetActive(false);
            }
            else if (i == 3)
            {
                currentStages[i] = stage4;
                currentStages[i].SetActive(false);
            }
        }
    }

    private void ResetTheCar()
    {
        // Respawns only when a car already exists and a spawn pose was saved by ChangeTheCar;
        // otherwise nothing happens.
        if (currentCar != null)
        {
            carHealth = 1.0f;

            if (OriginalCarTransform != null)
            {
                if (currentCar != null)
                {
                    Destroy(currentCar);
                }

                // Places a fresh car at the saved pose, then repeats the camera and collider
                // wiring done in ChangeTheCar.
                currentCar = GameObject.Instantiate(carPrefabs[currentCarIndex], OriginalCarTransform.transform.position, OriginalCarTransform.transform.rotation);
                carHealth = 1.0f;


                CarController3 carcontroller = currentCar.GetComponent<CarController3>();

                var camera = Camera.main;
                if (camera != null)
                {
                    CameraControl cc = camera.GetComponent<CameraControl>();
                    if (cc != null)
                    {
                        cc.Car = currentCar.transform;
                    }

                }

                if (carcontroller != null && carcontroller.CarBody != null)
                {
                    CarCollider cr = carcontroller.CarBody.GetComponent<CarCollider>();
                    if (cr != null)
                    {
                        cr.carController = carcontroller;
                    }
                }
            }
        }
    }

    public void RestartTheStage()
    {
        // Respawns the car in the current stage and returns to ReadyToPlay without rebuilding the
        // level.
        ResetTheCar();
        ReadyTheGame();
    }

    public void RestartTheLevel()
    {
        // An interstitial is only attempted when the player had already cleared at least one stage
        // of this level.
        if (currentStage > 0)
        {
            ShowInterstitialAd();
        }

        CreateTheLevel();
        ReadyTheGame();
    }

    public void IncreaseTheLevel()
    {
        // The new index is saved right away, so a restart of the app resumes from it.
        currentLevel++;
        LocalDataManager.Instance.CurrentLevel = currentLevel;
    }

    /// <summary>
    /// Advances and rebuilds the level, then shows the main menu; the variant below ends in the
    /// garage instead.
    /// </summary>
    public void SetTheNextLevel()
    {
        IncreaseTheLevel();
        CreateTheLevel();
        ChangeGameState(GameState.MainMenu);
    }

    public void SetTheNextLevelAndGoToGarage()
    {
        IncreaseTheLevel();
        CreateTheLevel();
        ChangeGameState(GameState.Garage);
    }

    /// <summary>
    /// Only saves the value; currentLevel in memory is left unchanged.
    /// </summary>
    public void SaveGameProgress(int levelReached)
    {
        LocalDataManager.Instance.CurrentLevel = levelReached;
    }

    private void SetLoadingProgress(float progressValue)
    {
        if (uiHandler != null && uiHandler.mFadeOutScreen != null)
        {
            // Fetches the FadeOut component on each call; nothing happens while uiHandler or its
            // fade screen is unset.
            fadeOutScript = uiHandler.mFadeOutScreen.GetComponent<FadeOut>();

            if (fadeOutScript != null && fadeOutScript.progressSlider != null)
            {
                fadeOutScript.progressSlider.value = progressValue;
            }
        }
    }

    //wait!
    private IEnumerator startloadingGameCoroutine(float waitTime, int whichButtonToEnable = 0)
    {
        // Each step sets the bar and then waits waitTime; with the 0.2 s used by Start, loading
        // spans five waits, about one second.
        SetLoadingProgress(0.1f);
        yield return new WaitForSeconds(waitTime);

        // Restores the car, its upgrade level, coins, level and car price saved in
        // LocalDataManager before the level is built.
        currentCarIndex = LocalDataManager.Instance.CurrentCar;
        currentCarUpgradeStatus = LocalDataManager.Instance.GetCarLevel(currentCarIndex);
        coins = LocalDataManager.Instance.Coins;
        currentLevel = LocalDataManager.Instance.CurrentLevel;
        carCost = LocalDataManager.Instance.CurrentCarCost;
        // A saved price of 0 means none was stored yet, so the first purchase price of 250 is set
        // and saved.
        if (carCost == 0)
        {
            carCost = 250;
            LocalDataManager.Instance.CurrentCarCost = carCost;
        }
       
        SoundController = GetComponent<SoundController>();
        // The level is built before the UI is looked up, so state changes made during building are
        // not sent to the UI unless uiHandler was set beforehand.
        CreateTheLevel();

        SetLoadingProgress(0.2f);
        yield return new WaitForSeconds(waitTime);

        uiCanvas = GameObject.FindGameObjectWithTag("uicanvas");
        if (uiCanvas != null)
        {
            uiHandler = uiCanvas.GetComponent<UIHandler>();
        }

        SetLoadingProgress(0.4f);
        yield return new WaitForSeconds(waitTime);

        // Entering MainMenu here tells the UI that was just found.
        ChangeGameState(GameState.MainMenu);
     
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Taptic.tapticOn = true;
        }
        
        // The preview cars stay hidden under this inactive parent until the garage shows them.
        if (previewCarsObject != null)
        {
            previewCarsObject.SetActive(false);
        }
        

        SetLoadingProgress(0.6f);
        yield return new WaitForSeconds(waitTime);

        // Builds a preview copy of every car prefab up front.
        PreloadGarageCars(0, carPrefabs.Length - 1);
     
        string devicekey =   SystemInfo.deviceUniqueIdentifier; 

        string appKey = "YOUR_IOS_APP_KEY";
        if (Application.platform == RuntimePlatform.Android)
        {
            appKey = "YOUR_ANDROID_APP_KEY";
        }

        // The ad SDK user id is the device's unique identifier; the app key is chosen per platform
        // above.
        IronSource.Agent.setUserId(devicekey);

        IronSource.Agent.init(appKey, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.BANNER);

        IronSource.Agent.loadInterstitial();

        // Registers the ad callbacks, if OnEnable has not already done so.
        RegisterToAdEvents();

        SetLoadingProgress(0.9f);
        yield return new WaitForSeconds(waitTime);

        if (Application.platform == RuntimePlatform.Android)
        {
            // On Android, the saved shadow setting picks quality level 1 with 90 m shadows, or
            // level 0 with shadows off.
            var setting = LocalDataManager.Instance.ShadowsAndroidOn;
            if (setting == true)
            {
                QualitySettings.SetQualityLevel(1);
                QualitySettings.shadowDistance = 90.0f;
            }
            else
            {
                QualitySettings.SetQualityLevel(0);
                QualitySettings.shadowDistance = 0.0f;
            }
        }

        // This check runs asynchronously; only its result sets isFirebaseAvailable, and loading
        // reports 100% without waiting for it.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
            var dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available)
            {
                isFirebaseAvailable = true;
            }
            else
            {
                Debug.LogError(
                  "Could not resolve all Firebase dependencies: " + dependencyStatus);
                isFirebaseAvailable = false;
            }
        });

        SetLoadingProgress(1f);
    }


    void Start()
    {
        SetLoadingProgress(0.0f);
        // The coroutine is kept in a field, and the bar is reset to 0 before the first step.
        loadgamecoroutine = startloadingGameCoroutine(0.2f);
        StartCoroutine(loadgamecoroutine); //Will wait!
    }

    private void PreloadGarageCars(int startIndex, int endIndex)
    {
        // A missing or empty array is replaced by one slot per car prefab.
        if (previewCarObjects == null || (previewCarObjects != null && previewCarObjects.Length == 0))
        {
            previewCarObjects = new GameObject[carPrefabs.Length];
        }

        for (int i = startIndex; i <= endIndex; i++)
        {
            if (i < previewCarObjects.Length)
            {
                if (previewCarObjects[i] == null)
                {
                    // Copies are spaced 30 units apart on the x axis so they do not overlap.
                    previewCarObjects[i] = GameObject.Instantiate(carPrefabs[i], new Vector3(30 * i, 0, 0), new Quaternion(0, 0, 0, 0));
                    // Clearing the tag keeps the copies out of the tag lookups this class uses for
                    // the car.
                    previewCarObjects[i].tag = "Untagged";
                    previewCarObjects[i].GetComponent<CarController3>().amIGalleryCar = true;
                    // Parenting under previewCarsObject means the copies share its hidden state.
                    previewCarObjects[i].transform.parent = previewCarsObject.transform;
                }
            }
        }
    }

    public GameObject GetPreviewCar(int index)
    {
        // Creates a preview car on first request; unlike PreloadGarageCars, it does not parent the
        // new copy under previewCarsObject.
        if (previewCarObjects == null)
        {
            previewCarObjects = new GameObject[carPrefabs.Length];
        }

        // An index past the array returns null instead of creating a car.
        if (previewCarObjects.Length > index)
        {
            if (previewCarObjects[index] == null)
            {
                previewCarObjects[index] = GameObject.Instantiate(carPrefabs[index], new Vector3(30 * index, 0, 0), new Quaternion(0, 0, 0, 0));
                previewCarObjects[index].tag = "Untagged";
                previewCarObjects[index].GetComponent<CarController3>().amIGalleryCar = true;
            }

            return previewCarObjects[index];
        }
        else
        {
            return null;
        }
    }

    #region EventRegistration

    void OnEnable()
    {
        // Subscribes whenever the object becomes enabled; the flag inside prevents duplicates.
        RegisterToAdEvents();
    }

    void OnDisable()
    {
        DeRegisterToAdEvents();
    }

    void RegisterToAdEvents()
    {
        print("RegisterToAdEvents");
        if (areAdCallbacksEnabled == false)
        {
            print("RegisterToAdEvents for real!");
            //REWARD VIDEO
            IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
            IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
            IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
            IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
            IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
            //INTERSTITIAL
            IronSourceEvents.onInterstitialAdClosedEvent += InterstitialClosed;
            areAdCallbacksEnabled = true;
        }
    }

    void DeRegisterToAdEvents()
    {
        print("DeRegisterToAdEvents");
        // Only unsubscribes if registration happened, so the flag and the subscriptions stay in
        // step.
        if (areAdCallbacksEnabled == true)
        {
            print("DeRegisterToAdEvents for real");
            //REWARD VIDEO
            IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
            IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChangedEvent;
            IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoAdStartedEvent;
            IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoAdEndedEvent;
            IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;
            //INTERSTITIAL
            IronSourceEvents.onInterstitialAdClosedEvent -= InterstitialClosed;
            areAdCallbacksEnabled = false;
        }

    }

    #endregion


    public void SetCoinTargets()
    {
        GameObject[] coinObjects;
        // Counts only active coins, which is why inactive stages do not add to the target.
        coinObjects = GameObject.FindGameObjectsWithTag("coin");
        if (coinObjects != null)
        {
            currentStageCoinTarget = coinObjects.Length;
            collectedCoinsInStage = 0;

        }
        else
        {
            currentStageCoinTarget = 1;
            collectedCoinsInStage = 0;
        }
    }

    public bool IsLoadedStageComplete()
    {
        bool isLoadedStageComplete = false;

        // Also true once more coins than the target have been counted.
        if (collectedCoinsInStage >= currentStageCoinTarget)
        {
            isLoadedStageComplete = true;
        }

        return isLoadedStageComplete;
    }

    public void CollectCoinInStage(int amount = 1)
    {
        collectedCoinsInStage+=amount;

        // Runs the end-of-stage logic on every call at or past the target, not only on the first.
        if (collectedCoinsInStage >= currentStageCoinTarget)
        {

            // Clears the held steering so the car does not keep turning into the next state.
            isPressingLeft = false;
            isPressingRight = false;

            // More stages after the current one means StageSuccess; otherwise the level is done
            // and the coin total is saved.
            if (currentStages != null && currentStages.Length > currentStage + 1)
            {
                ChangeGameState(GameState.StageSuccess);
            }
            else
            {
                ChangeGameState(GameState.Success);
                LocalDataManager.Instance.Coins = coins;
            }
        }
    }



    private GameObject celebrationStand = null;

    public void LaunchCarCelebration()
    {
        if (celebrationStandPrefab != null)
        {
            // Spawns the stand at the car's pose and parents the car to it, so the car moves with
            // the stand.
            celebrationStand = GameObject.Instantiate(celebrationStandPrefab, currentCar.transform.position, currentCar.transform.rotation);
            // Because the car is now a child of the stand, destroying the stand in ChangeGameState
            // also removes the car.
            currentCar.transform.parent = celebrationStand.transform;
        }
    }

    public void LaunchCarUpgradedCelebrationStandEffect()
    {
        if (celebrationStand != null)
        {
            // Only works after LaunchCarCelebration has created a stand with a
            // CelebrationStandHandler.
            var standHandler = celebrationStand.GetComponent<CelebrationStandHandler>();
            if (standHandler != null)
            {
                standHandler.SetCarUpgradeEffect();
            }
        }
    }

    public void UpgradeTheCarWithEffects()
    {
        if (currentCar != null)
        {
            var carController = currentCar.GetComponent<CarController3>();
            if (carController != null)
            {
                carController.StartUpgradeAnimationAndUpgradeCar();
            }
        }
    }

    public void StartTheGame()
    {
        ChangeGameState(GameState.Playing);
    }

    public void ReadyTheGame()
    {
        ChangeGameState(GameState.ReadyToPlay);
    }

    public void ChangeGameState(GameState toState)
    {
        // Leaving Success removes the celebration stand, and the car with it, and clears the risen
        // flag.
        if (gameState == GameState.Success && celebrationStand != null)
        {
            Destroy(celebrationStand);
            celebrationStandHasRisen = false;
        }

        gameState = toState;

        if (uiHandler != null)
        {
            uiHandler.GameStateChanged();
        }

        if (toState == GameState.Playing)
        {
            // Entering Playing starts the low-gas engine sound on channel 0.
            data.SoundController.PlayEngineLowGasSound(0);

            // The level-start event is logged only when play begins on the first stage, so a stage
            // restart does not log it again.
            if (currentStage == 0)
            {
                if (isFirebaseAvailable == true)
                {
                    // Reported one-based: currentLevel 0 is sent as "level_1".
                    int lvl = currentLevel + 1;
                    FirebaseAnalytics.LogEvent("Level_started", "level", "level_"+ lvl);
                }
            }
        }
        else if (toState == GameState.ReadyToPlay) //From the restart
        {
            //Make engine idle sound!
            data.SoundController.StopEngineIdleSound(0);
            data.SoundController.PlayEngineIdleSound(0);
        }
        else
        {
            // Every other state silences the engine and skid sounds; both success states then
            // return to engine idle.
            data.SoundController.StopEngineSound(0);
            data.SoundController.StopEngineLowGasSound(0);
            data.SoundController.StopSkidSound();

            if (toState == GameState.Success || toState == GameState.StageSuccess)
            {
                data.SoundController.PlayEngineIdleSound(0);
            }
        }

    }

    public void LaunchMainMenu()
    {
        // Clears the first-press flag so input handling elsewhere waits for a fresh press in the
        // menu.
        hasReleasedFirstPress = false;
    }

    public void IncreaseCoins(int amount = 1)
    {
        coins += amount;
    }

    public bool hasReleasedFirstPress = false;



    void Update()
    {
        // Smooths the unscaled frame time, keeping 10% of each new sample.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;

        AdShownTimer += Time.deltaTime;
    }

    public bool IsTurningLeft()
    {
        // The on-screen button flag or the A key both count as steering left; D does the same for
        // right.
        return data.isPressingLeft || Input.GetKey(KeyCode.A);
    }

    public bool IsTurningRight()
    {
        return data.isPressingRight || Input.GetKey(KeyCode.D);
    }

    private float deltaTime = 0.0f;
    private string fpstext;
    private GUIStyle fpstextstyle;
    private Rect fpsrect;

    void OnGUI()
    {
    }

    public int CarMaxUpgradeLevel()
    {
        return carMaxUpgradeLevel;
    }

    public int carCost;

    public int PurchaseCar()
    {
        int newIndex = 0;

        // The price is reread from saved data each time instead of trusting the field.
        carCost = LocalDataManager.Instance.CurrentCarCost;

        // When coins fall short nothing changes and 0 is returned.
        if (coins >= carCost)
        {
            coins -= carCost;
            // Each purchase raises the next price by 250 up to 1000; for example, 750 becomes
            // 1000, and 1000 stays 1000.
            carCost += 250;
            if (carCost > 1000)
            {
                carCost = 1000;
            }
            LocalDataManager.Instance.CurrentCarCost = carCost;

            var ldm = LocalDataManager.Instance;

            // Unlocks a random locked car, as chosen by LocalDataManager, and saves the reduced
            // coin total.
            newIndex = ldm.GetRandomLockedCarIndex();
            ldm.SetCarOpen(newIndex, true);

            ldm.Coins = coins;
        }

        return newIndex;
    }


    /// <summary>
    /// Records that the close event arrived first, so a later reward event can finish the upgrade
    /// on its own.
    /// </summary>
    private bool rewardedVideoAdClosedAlreadyCalled = false;

    public bool shouldBeRewardedCarUpgrade = false;
    public bool shouldBeRewardedStageContinue = false;
    public bool shouldBeRewardedCoins = false;

    /// <summary>
    /// Mirrors the latest availability reported by the ad SDK.
    /// </summary>
    public bool rewardedVideoAvailability;
    private int rewardedShownSession;

    void RewardedVideoAdOpenedEvent()
    {
        print("Video RewardedVideoAdOpenedEvent");
    }

    void RewardedVideoAdClosedEvent()
    {
        print("Video RewardedVideoAdClosedEvent");
        rewardedVideoAdClosedAlreadyCalled = true;
        // The rewarded video ad was closed.

        if (uiHandler != null)
        {
            // If the reward event already set the upgrade flag, closing the ad delivers the
            // upgrade now.
            if (shouldBeRewardedCarUpgrade == true)
            {
                print("Video RewardedVideoAdClosedEvent: shouldBeRewardedCarUpgrade");
                shouldBeRewardedCarUpgrade = false;
                uiHandler.GetSuccessUIScript().CallbackFromRewardedVideoSuccess();

            }
            else if (shouldBeRewardedStageContinue == true)
            {
                print("Video RewardedVideoAdClosedEvent: shouldBeRewardedStageContinue");
            }
            else if (shouldBeRewardedCoins == true)
            {
                print("Video RewardedVideoAdClosedEvent: shouldBeRewardedCoins");
                shouldBeRewardedCoins = false;
                // Grants 100 coins and saves them, if the coin flag is still set when the ad
                // closes.
                coins += 100;
                LocalDataManager.Instance.Coins = coins;

            }
        }        
    }

    void InterstitialClosed()
    {
        print("InterstitialClosed -> load new interstitial");
        // A new interstitial is loaded after each close, so the next ShowInterstitialAd has one
        // ready.
        IronSource.Agent.loadInterstitial();
    }

    void OnApplicationPause(bool isPaused)
    {
        print("OnApplicationPause: " + isPaused);
        // The ad SDK needs the app's pause and resume events.
        IronSource.Agent.onApplicationPause(isPaused);
    }

    /************* RewardedVideo Delegates *************/

    void RewardedVideoAvailabilityChangedEvent(bool available)
    {
        print("Video RewardedVideoAvailabilityChangedEvent");
        rewardedVideoAvailability = available;
    }

    /************* RewardedVideo AdInfo Delegates *************/

    void RewardedVideoAdStartedEvent()
    {
        print("Video RewardedVideoAdStartedEvent");
    }

    void RewardedVideoAdEndedEvent()
    {
        print("Video RewardedVideoAdEndedEvent");
    }

    void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
    {
        print("Video RewardedVideoAdRewardedEvent");

        print("Rewarded placement was: " + placement.getPlacementName());

        // All reward flags are cleared first, so only the placement named in this event can be
        // pending.
        shouldBeRewardedCarUpgrade = false;
        shouldBeRewardedStageContinue = false;
        shouldBeRewardedCoins = false;

        if (placement.getPlacementName() == "UpgradeCar")
        {
            print("CarUpgrade Video RewardedVideoAdRewardedEvent");
            shouldBeRewardedCarUpgrade = true;

            // Close and reward events can arrive in either order. If the close already happened,
            // the upgrade is delivered here; otherwise the flag set above lets the close event
            // deliver it.
            if (rewardedVideoAdClosedAlreadyCalled == true)
            {
                rewardedVideoAdClosedAlreadyCalled = false;
                shouldBeRewardedCarUpgrade = false;
                uiHandler.GetSuccessUIScript().CallbackFromRewardedVideoSuccess();
            }
        }
        else if (placement.getPlacementName() == "ContinueLevel")
        {
            print("ContinueLevel Video RewardedVideoAdRewardedEvent");

            shouldBeRewardedStageContinue = false;
            // The continue reward respawns the car in the current stage right away.
            RestartTheStage();
        }
        else if (placement.getPlacementName() == "CoinReward")
        {
            print("CoinReward Video RewardedVideoAdRewardedEvent");
            shouldBeRewardedCoins = false;
            // The coin reward is paid here, with the coin flag cleared so the close event does not
            // pay it.
            coins += 100;
            LocalDataManager.Instance.Coins = coins;

        }
    }

    void RewardedVideoAdShowFailedEvent(IronSourceError error)
    {
        print("Video RewardedVideoAdShowFailedEvent: " + error.getDescription());
    }

    public void ShowInterstitialAd()
    {
        // No interstitial on the first level. The first eligible call shows one at once; after
        // that, at least 120 scaled seconds must pass between them.
        if (currentLevel > 0)
        {
            if (FirstTimeAdShown == false)
            {
                FirstTimeAdShown = true;

                AdShownTimer = 0.0f;
                ShowInterstitialForReal();
            }
            else
            {
                // For example, a call 90 s after the last ad is skipped, and one at 125 s shows
                // the ad and restarts the timer.
                if (AdShownTimer > 120.0f)
                {
                    AdShownTimer = 0.0f;
                    ShowInterstitialForReal();
                }
            }
        }
    }

    void ShowInterstitialForReal()
    {
        IronSource.Agent.showInterstitial();
    }

    public void ShowRewardedVideoAd(RewardedPlacement placement)
    {
        // Clears the close-first marker so the event order is tracked fresh for this ad.
        rewardedVideoAdClosedAlreadyCalled = false;
        reqardedVideoAsked = placement;

        string placementstring= "NONE";
        // Only three placements have names; any other value, including RewardedCarUpgradeByAds, is
        // sent as "NONE".
        if (placement == RewardedPlacement.RewardedCoins)
        {
            placementstring = "CoinReward";
        }
        else if (placement == RewardedPlacement.RewardedCarUpgradeByCoins)
        {
            placementstring = "UpgradeCar";
        }
        else if (placement == RewardedPlacement.RewardedStageContinue)
        {
            placementstring = "ContinueLevel";
        }

        IronSource.Agent.showRewardedVideo(placementstring);

        // The lifetime and session counters go up when the ad is requested, whether or not it is
        // then shown.
        LocalDataManager.Instance.RewardedShownLifetime += 1; 
        rewardedShownSession += 1;

        if (isFirebaseAvailable == true)
        {
            // Lifetime milestones are every 10 below 100 and every 100 from then on. For example,
            // 30 and 200 are logged, but 150 is not, and it falls back to the session check. Every
            // fifth ad in a session is also logged when no milestone applies.
            bool isDivideBy10 = (LocalDataManager.Instance.RewardedShownLifetime < 100)  && (LocalDataManager.Instance.RewardedShownLifetime % 10 ) == 0;
            bool isDivideBy100 = (LocalDataManager.Instance.RewardedShownLifetime >= 100) && (LocalDataManager.Instance.RewardedShownLifetime % 100) == 0;
            
            if (isDivideBy10 == true || isDivideBy100 == true)
            {
                FirebaseAnalytics.LogEvent("Rewarded_lifetime_" + LocalDataManager.Instance.RewardedShownLifetime);
            }
            else if (rewardedShownSession % 5 == 0)
            {
                FirebaseAnalytics.LogEvent("Rewarded_started_" + rewardedShownSession);
            }

            // The placement name is logged for every request while Firebase is available.
            FirebaseAnalytics.LogEvent("Rewarded_video", "placements", placementstring);
        }

    }

    //OBSOLETE
    public void LoadRewardedVideo()
    {
    }

    public void SetGDPRAskedToAdComponent(bool askedAndAccepted)
    {
        // Passes the player's consent answer to the ad SDK.
        IronSource.Agent.setConsent(askedAndAccepted);
    }
}
