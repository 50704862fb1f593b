/*
 * Runs the garage screen: enabling it shows the pool of preview cars, puts the camera into garage
 * mode at the cameraposition pose, stands the current car on carStandingBase and darkens locked
 * cars. Picking a preview moves that car onto the stand, and saves it as the current car only if
 * it is unlocked. Buying a car runs an eight-step roulette coroutine that highlights random locked
 * buttons; UnlockForReal then charges through GameData.PurchaseCar. Disabling the screen
 * reconciles the previewed car with the saved one, leaves garage camera mode and calls
 * GameData.ChangeTheCar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GarageUI : MonoBehaviour
{ 

    public GameObject cameraposition;
    public GameObject carStandingBase;
    public GameObject carPreviewParent;
    public GameObject monsterCarsLockedText;
    /// <summary>
    /// Index of the car now on the stand; SelectCarPreview reads it to know which car to send back
    /// into the pool, and it starts at 0.
    /// </summary>
    private int previewCarIndex;
    private int originalCarIndex;

    CameraControl camScript;
    private Camera camMain;

    /// <summary>
    /// Buttons tagged garagebutton, found on the first enable and reused afterwards; the roulette
    /// indexes this array directly with a car index.
    /// </summary>
    GameObject[] theButtons;
    CarPreviewBtn[] carPreviewScripts;
    private int howManyRouletteCars = 0;
    private int randomBtnIndex = 0;
    private IEnumerator roulettecoroutine;

    /// <summary>
    /// Swaps the stand car: the old one is reparented to previewCarsObject at local x 50 and the
    /// new one is placed at the base origin. If index equals previewCarIndex, both references are
    /// the same car, and it ends up on the base because that move comes last.
    /// GameData.currentCarIndex follows the preview even for a locked car, but the saved CurrentCar
    /// changes only for an open one. Upgrade status takes the stored level, which is -1 for a
    /// locked car.
    /// </summary>
    public void SelectCarPreview(int index)
    {
        GameObject theCarThatShouldStand = GameData.data.GetPreviewCar(index);
        GameObject theCarThatShouldBeRemoved = GameData.data.GetPreviewCar(previewCarIndex);

        theCarThatShouldBeRemoved.transform.parent = GameData.data.previewCarsObject.transform;
        theCarThatShouldBeRemoved.transform.localPosition = new Vector3(50f, 0f, 0f);

        theCarThatShouldStand.transform.parent = carStandingBase.transform;
        theCarThatShouldStand.transform.localPosition = new Vector3(0, 0, 0);

        previewCarIndex = index;

        GameData.data.currentCarIndex = index;

        LocalDataManager localData = LocalDataManager.Instance;
        if(localData != null && localData.IsCarOpen(index))
        {
            localData.CurrentCar = index;
        }
        GameData.data.currentCarUpgradeStatus = localData.GetCarLevel(index);
        theCarThatShouldStand.GetComponent<CarController3>().SetCarUpgradeAccordingToValueIfNotCorrect();

    }

    // Use this for initialization
    void Start()
    {
        camMain = Camera.main;
        camScript = camMain.GetComponent<CameraControl>();
    }

    void OnEnable()
    {
        // OnEnable runs before Start on the first activation, so the camera is looked up here as
        // well.
        if(camMain == null)
        {
            camMain = Camera.main;
            camScript = camMain.GetComponent<CameraControl>();
        }

        if (GameData.data.previewCarsObject != null)
        {
            GameData.data.previewCarsObject.SetActive(true);
        }
            if (camScript != null)
        {
            camScript.isGarageCamera = true;
        }
        if(camMain != null && camMain.transform != null && cameraposition != null)
        {
            camMain.transform.position = cameraposition.transform.localPosition;
            camMain.transform.rotation = cameraposition.transform.rotation;
        }

        SelectCarPreview(GameData.data.currentCarIndex);

        // Only the first enable collects the button scripts; later enables skip to refreshing just
        // the button whose carIndex matches the current car.
        if (theButtons == null)
        {
            theButtons = GameObject.FindGameObjectsWithTag("garagebutton");
        }

        if(theButtons != null)
        {
            if(carPreviewScripts == null)
            {
                carPreviewScripts = new CarPreviewBtn[theButtons.Length];
                for(int i = 0; i < theButtons.Length; i++)
                {
                    carPreviewScripts[i] = theButtons[i].GetComponent<CarPreviewBtn>();
                }
            }
            else
            {
                if(carPreviewScripts != null)
                {
                    for (int i = 0; i < carPreviewScripts.Length; i++)
                    {
                        if (carPreviewScripts[i].carIndex == GameData.data.currentCarIndex)
                        {
                            print("update preview for the active car");
                            carPreviewScripts[i].UpdatePreview();
                        }
                    }
                }
            }
            
        }

        SetLockedCarsBlack();
        // Once 12 or more cars are open, the locked monster cars notice is hidden.
        if(monsterCarsLockedText != null && LocalDataManager.Instance.NumberOfCarsOpen >= 12)
        {
            monsterCarsLockedText.SetActive(false);
        }
    }

    /// <summary>
    /// If the car left on the stand is locked, currentCarIndex falls back to the saved CurrentCar;
    /// either way the upgrade status is reloaded for the resulting index.
    /// </summary>
    void OnDisable()
    {
        if (LocalDataManager.Instance.IsCarOpen(GameData.data.currentCarIndex))
        {
            LocalDataManager.Instance.CurrentCar = GameData.data.currentCarIndex;
            GameData.data.currentCarUpgradeStatus = LocalDataManager.Instance.GetCarLevel(GameData.data.currentCarIndex);
        }
        else
        {
            GameData.data.currentCarIndex = LocalDataManager.Instance.CurrentCar;
            GameData.data.currentCarUpgradeStatus = LocalDataManager.Instance.GetCarLevel(GameData.data.currentCarIndex);
        }

        if (camScript != null)
        {
            camScript.isGarageCamera = false;
        }

        if (GameData.data.previewCarsObject != null)
        {
            GameData.data.previewCarsObject.SetActive(false);
        }
        GameData.data.ChangeTheCar();
    }

    /// <summary>
    /// Searches for the tagged buttons again on each call, because the local array hides the cached
    /// field, and has every button redraw its preview.
    /// </summary>
    public void RefreshButtons()
    {
        GameObject[] theButtons = GameObject.FindGameObjectsWithTag("garagebutton");
        if (theButtons != null)
        {
            for (int i = 0; i < theButtons.Length; i++)
            {
                CarPreviewBtn previewBtnScript = theButtons[i].GetComponent<CarPreviewBtn>();
                previewBtnScript.UpdatePreview();
            }
        }
    }

    /// <summary>
    /// Only darkens locked cars and restores no colours; a car opened by UnlockForReal gets
    /// SetOriginalColors there instead.
    /// </summary>
    public void SetLockedCarsBlack()
    {
        for(int i = 0; i < GameData.data.carPrefabs.Length; i++)
        {
            CarController3 carController = GameData.data.GetPreviewCar(i).GetComponent<CarController3>();
            if (!LocalDataManager.Instance.IsCarOpen(i))
            {
                carController.SetShadersBlack();
            }
        }
    }

    public void WatchAdForCoins()
    {
        if (GameData.data.rewardedVideoAvailability) {
            GameData.data.ShowRewardedVideoAd(RewardedPlacement.RewardedCoins);
        }
    }

    /// <summary>
    /// Gate for the buy button: the roulette starts only while some car is still locked and the
    /// coins cover carCost.
    /// </summary>
    public void UnlockRandomCar()
    {
        print("AreThereCarLeftToOpen " + LocalDataManager.Instance.AreThereCarLeftToOpen);
        print("GameData.data.coins "+ GameData.data.coins);
        print("GameData.data.carCost " + GameData.data.carCost);
        if(LocalDataManager.Instance.AreThereCarLeftToOpen && GameData.data.coins >= GameData.data.carCost)
        {
            StartRoulette();

        }
    }

    private void UnlockForReal()
    {
        // Checked again because the coins or locks may have changed during the roulette's run of
        // about one second.
        if (LocalDataManager.Instance.AreThereCarLeftToOpen && GameData.data.coins >= GameData.data.carCost)
        {
            // The car that opens is the index PurchaseCar returns; the roulette highlight does not
            // choose it.
            int carIndex = GameData.data.PurchaseCar();
            GameData.data.GetPreviewCar(carIndex).GetComponent<CarController3>().SetOriginalColors();
            RefreshButtons();
            SelectCarPreview(carIndex);

            if(LocalDataManager.Instance.NumberOfCarsOpen >= 12 && monsterCarsLockedText != null)
            {
                monsterCarsLockedText.SetActive(false);
            }
        }
    }

    private void StartRoulette()
    {
        howManyRouletteCars = 0;
        randomBtnIndex = 0;
        // Starting wait of 0.2 s, multiplied by 0.9 after each step: 0.2, 0.18, 0.162 and so on,
        // about 1.14 s over the eight steps.
        roulettecoroutine = RouletteChangeSelection(0.2f);
        StartCoroutine(roulettecoroutine);
    }

    private IEnumerator RouletteChangeSelection(float waitTime)
    {
        for(int i = 0; i < 8; i++)
        {
            SetNextRandomBtnSelection();
            yield return new WaitForSeconds(waitTime);
            waitTime *= 0.9f;
        }

        // Restores full opacity on the last highlighted button before the purchase.
        Image randomBtnImage = theButtons[randomBtnIndex].GetComponent<Image>();
        if (randomBtnImage != null)
        {
            randomBtnImage.color = new Color(randomBtnImage.color.r, randomBtnImage.color.g, randomBtnImage.color.b, 1);
        }
        UnlockForReal();
    }

    /// <summary>
    /// Moves the highlight: it resets the previously dimmed button to alpha 1, picks a random
    /// locked car index and dims that button to alpha 0.5. The highlight is skipped when the index
    /// falls outside the button array.
    /// </summary>
    private void SetNextRandomBtnSelection()
    {
        if(theButtons != null)
        {
            if(theButtons.Length > randomBtnIndex)
            {
                Image randomBtnImage = theButtons[randomBtnIndex].GetComponent<Image>();

                if (randomBtnImage != null)
                {
                    randomBtnImage.color = new Color(randomBtnImage.color.r, randomBtnImage.color.g, randomBtnImage.color.b, 1);
                }

                randomBtnIndex = LocalDataManager.Instance.GetRandomLockedCarIndex();
                if (theButtons.Length > randomBtnIndex)
                {
                    randomBtnImage = theButtons[randomBtnIndex].GetComponent<Image>();

                    if (randomBtnImage != null)
                    {
                        randomBtnImage.color = new Color(randomBtnImage.color.r, randomBtnImage.color.g, randomBtnImage.color.b, 0.5f);
                    }
                }
            }
        }
    }

    void Update()
    {
    }

}
