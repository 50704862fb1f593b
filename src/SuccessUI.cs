/*
 * Drives the level-success panel. Each enable shows the level number, saves progress for the next
 * level and picks one option panel: upgrade the car via a rewarded video, get a new car when the
 * car is at max upgrade, or go to the next level. In the upgrade path a coroutine reveals the skip
 * button after 2 s unless the upgrade was pressed. A rewarded-video success callback upgrades the
 * car and shows the upgraded view 2.5 s later. The same enable decides whether to show a rate-me
 * dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SuccessUI : MonoBehaviour
{

    public Text LevelSucceededText;
    public GameObject UpgradeTheCarOption;
    public GameObject GetNewCarOption;
    public GameObject NextLevelOption;
    public GameObject NoThanks_nextlevel;
    public GameObject carUpgradedView;
    public GameObject upgradeCarButton;

    private float runningTime;
    private bool upgradeCarPressed;

    public GameObject topicItem;
    public GameObject rateMeDialog;
    public Text carUpgradeLevelText;
    /// <summary>
    /// Counts qualifying enables since the last rate-me prompt for this component's lifetime. When
    /// RateMeAsked is already above 0, the start of 19 means the second qualifying enable lifts it
    /// to 21 and shows the dialog.
    /// </summary>
    private int ratemeAskedSinceCounter = 19;
    private IEnumerator enablebuttoncoroutine;

    void Start()
    {
    }

    private void OnEnable()
    {
        if (rateMeDialog != null)
        {
            rateMeDialog.SetActive(false);
        }

        if (LevelSucceededText != null)
        {
            topicItem.SetActive(true);
            int levelNo = GameData.data.currentLevel + 1;
            LevelSucceededText.text = "LEVEL " + levelNo + "\nSUCCESSFUL!";
        }

        // Saves currentLevel + 1, the level after the one just won, before any option panel is
        // chosen.
        GameData.data.SaveGameProgress(GameData.data.currentLevel + 1);

        // The upgrade offer needs level index 2 or higher, a car below max upgrade and a rewarded
        // video ready; otherwise a maxed car gets the new-car option and anything else gets the
        // next-level option.
        if (GameData.data.currentLevel >= 2 &&
            GameData.data.currentCarUpgradeStatus < GameData.data.CarMaxUpgradeLevel() &&
            GameData.data.rewardedVideoAvailability)
        {
            UpgradeTheCarOption.SetActive(true);
            GetNewCarOption.SetActive(false);
            NextLevelOption.SetActive(false);
            NoThanks_nextlevel.SetActive(false);

            if (NoThanks_nextlevel != null)
            {
                runningTime = 0f;
                upgradeCarPressed = false;
                NoThanks_nextlevel.SetActive(false);
            }

            if (upgradeCarButton != null)
            {
                upgradeCarButton.SetActive(true);
            }

            if (carUpgradedView != null)
            {
                carUpgradedView.SetActive(false);
            }

            // Mode 1: after 2 s the skip button appears, unless the upgrade was pressed in the
            // meantime.
            enablebuttoncoroutine = enableNextLevelButton(2f, 1);
            StartCoroutine(enablebuttoncoroutine);
        }
        else if (GameData.data.currentCarUpgradeStatus >= GameData.data.CarMaxUpgradeLevel())
        {
            UpgradeTheCarOption.SetActive(false);
            GetNewCarOption.SetActive(true);
            NextLevelOption.SetActive(false);
        }
        else
        {
            if (!GameData.data.rewardedVideoAvailability)
            {
                // Requests a video so that a later showing can meet the video condition above.
                GameData.data.LoadRewardedVideo();
            }

            UpgradeTheCarOption.SetActive(false);
            GetNewCarOption.SetActive(false);
            NextLevelOption.SetActive(true);
        }

        // There are at most 4 asks, none after a rate click, and only past level index 3; the
        // first ask comes at once, and later ones wait for the counter to exceed 20.
        if (LocalDataManager.Instance.RateMeClicked == false && LocalDataManager.Instance.RateMeAsked < 4)
        {
            if (GameData.data.currentLevel > 3 && LocalDataManager.Instance.RateMeAsked == 0)
            {
                ShowRateMeDialog();
                ratemeAskedSinceCounter = 0;
            }
            else if (GameData.data.currentLevel > 3)
            {
                ratemeAskedSinceCounter++;
                if (ratemeAskedSinceCounter > 20)
                {
                    ShowRateMeDialog();
                    ratemeAskedSinceCounter = 0;
                }
            }
        }
    }

    private void enableNoThanks()
    {
        if (NoThanks_nextlevel != null)
        {
            NoThanks_nextlevel.SetActive(true);
        }
    }

    public void UpgradeCarPressed()
    {
        // Marks the press so the pending mode-1 coroutine does not bring the skip button back
        // while the ad plays.
        upgradeCarPressed = true;
        if (NoThanks_nextlevel != null)
        {
            NoThanks_nextlevel.SetActive(false);
        }
        GameData.data.ShowRewardedVideoAd(RewardedPlacement.RewardedCarUpgradeByCoins);
    }

    public void CallbackFromRewardedVideoSuccess()
    {
        GameData.data.UpgradeTheCarWithEffects();
        // The button is hidden at once so the upgrade cannot be requested again; the upgraded view
        // follows 2.5 s later through mode 0.
        upgradeCarButton.SetActive(false);

        if (carUpgradedView != null)
        {
            if (NoThanks_nextlevel != null)
            {
                NoThanks_nextlevel.SetActive(false);
            }
            enablebuttoncoroutine = enableNextLevelButton(2.5f);
            StartCoroutine(enablebuttoncoroutine);
        }
    }

    IEnumerator enableNextLevelButton(float waitTime, int whichButtonToEnable = 0)
    {
        yield return new WaitForSeconds(waitTime);

        // Mode 0 shows the upgrade result with the car's new level and hides the topic item; any
        // other mode reveals the skip button.
        if (whichButtonToEnable == 0)
        {
            upgradeCarPressed = false;
            carUpgradedView.SetActive(true);
            if (carUpgradeLevelText != null)
            {
                carUpgradeLevelText.text = "UPGRADE LEVEL " + GameData.data.currentCarUpgradeStatus;
            }
            if (topicItem != null)
            {
                topicItem.SetActive(false);
            }
        }
        else if (NoThanks_nextlevel != null && upgradeCarPressed == false)
        {
            NoThanks_nextlevel.SetActive(true);
        }

    }

    public void RateMeYes()
    {
        LocalDataManager.Instance.RateMeClicked = true;
        if (rateMeDialog != null)
        {
            rateMeDialog.SetActive(false);
        }

        // Opens the store page for the running platform; on other platforms the click is only
        // recorded.
        if (Application.platform == RuntimePlatform.Android)
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=YOUR_ANDROID_PACKAGE_ID");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Application.OpenURL("https://itunes.apple.com/us/app/stunt-drift/idYOUR_APP_STORE_ID?mt=8");
        }
    }

    public void RateMeNo()
    {
        if (rateMeDialog != null)
        {
            rateMeDialog.SetActive(false);
        }
    }

    public void ShowRateMeDialog()
    {
        if (rateMeDialog != null)
        {
            // Counted only when the dialog exists, so the four-ask cap in OnEnable tracks dialogs
            // actually shown.
            LocalDataManager.Instance.RateMeAsked += 1;
            rateMeDialog.SetActive(true);
        }
    }

}
