/*
 * Runs after a crash and decides between a restart panel and a continue panel. On stage 0, or when
 * no rewarded video is ready, it shows the restart panel and asks GameData to load a video if
 * needed. Otherwise it shows the continue panel with a countdown from five. The enableRestartUI
 * coroutine ticks that countdown and switches to the restart panel at zero. ContinueButtonPressed
 * stops the countdown and shows the rewarded ad when one is available, then switches to the
 * restart panel either way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CrashUIHandler : MonoBehaviour
{
    public GameObject RestartUI;
    public GameObject ContinueUI;
    public Text countdownText;

    private int countDown = 5;
    private IEnumerator dismissContinueCoroutine;

    void OnEnable()
    {
        if ((GameData.data.currentStage == 0) || (GameData.data.rewardedVideoAvailability == false))
        {
            if (GameData.data.rewardedVideoAvailability == false)
            {
                GameData.data.LoadRewardedVideo();
            }
            ChangeToRestartUI();
        }
        else
        {
            if (RestartUI != null)
            {
                RestartUI.SetActive(false);
            }

            if (ContinueUI != null)
            {
                ContinueUI.SetActive(true);

                // The countdown starts only when countdownText is assigned. Without it, the
                // continue panel stays up until the button is pressed.
                if (countdownText != null)
                {
                    countDown = 5;
                    countdownText.text = "" + countDown;

                    dismissContinueCoroutine = enableRestartUI(1f);
                    StartCoroutine(dismissContinueCoroutine);
                }
            }
        }

    }

    void ChangeToRestartUI()
    {
        if (RestartUI != null)
        {
            RestartUI.SetActive(true);
        }

        if (ContinueUI != null)
        {
            ContinueUI.SetActive(false);
        }
    }

    IEnumerator enableRestartUI(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        // With waitTime 1, each number from 5 down to 0 stays on screen for one second. The
        // restart panel therefore appears about six seconds after enabling.
        while (countDown>0)
        {
            countDown--;
            if (countdownText != null)
            {
                countdownText.text = "" + countDown;
            }
            yield return new WaitForSeconds(waitTime);
        }
        ChangeToRestartUI();
    }

    public void ContinueButtonPressed()
    {
        if (GameData.data.rewardedVideoAvailability)
        {
            // Stops the running countdown so it cannot switch panels later.
            StopAllCoroutines();
            GameData.data.ShowRewardedVideoAd(RewardedPlacement.RewardedStageContinue);
            ChangeToRestartUI();
        }
        else
        {
            GameData.data.LoadRewardedVideo();
            ChangeToRestartUI();
        }
    }
}
