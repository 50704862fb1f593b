/*
 * Plays the between-stage sequence. On enable it shows "STAGE n COMPLETE" and the level number.
 * Update then launches the fly-by after 1.5 s, and from 2.0 s it advances GameData to the next
 * stage once and relabels the text. When the fly-by script reports destroyed, a coroutine waits
 * 1.2 s, hides the fly-by, zeroes the timer and sets the game state to ReadyToPlay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StageSuccessUI : MonoBehaviour
{
    private float timeToShowStageComplete = 1.5f;
    public Text stageCompleteTxt;
    public Text LevelTxt;
    private float slideDoorDeltaBase = 100f;
    public Text NextStageTxt;
    private float timeToShowNextStage = 0.5f;

    /// <summary>
    /// Seconds since the panel was enabled; it is zeroed only in dismissAndReset and not in
    /// OnEnable, so a new showing starts from zero only after the previous one ended through that
    /// path.
    /// </summary>
    private float currentTimeSinceEnable;
    private float startingPosLeft;
    private float startingPosRight;
    public GameObject LeftDoor;
    public GameObject RightDoor;
    private bool hasSetTheNextStage;
    public GameObject flyByEffect;
    private FlyByEffect flyByScript;
    private ShowText stageCompleteScript;
    private bool hasLaunchedFlyby;
    private System.Collections.IEnumerator coroutine;


    void Start()
    {
        stageCompleteScript = stageCompleteTxt.GetComponent<ShowText>();
    }


    private void OnEnable()
    {
        if (GameData.data == null)
        {
            return;
        }

        startingPosLeft = -Screen.width * 0.5f;
        startingPosRight = Screen.width * 1.5f;

        hasSetTheNextStage = false;
        hasLaunchedFlyby = false;

        if (flyByEffect != null)
        {
            flyByScript = flyByEffect.GetComponent<FlyByEffect>();
        }

        if (stageCompleteScript == null) stageCompleteScript = stageCompleteTxt.GetComponent<ShowText>();

        if (stageCompleteTxt != null)
        {
            // currentStage is zero-based and the label is one-based, so stage index 0 shows as
            // STAGE 1.
            int stageNo = GameData.data.currentStage + 1;
            var textMsg = "STAGE " + stageNo + "\nCOMPLETE";

            if (stageCompleteScript != null)
            {
                stageCompleteScript.ShowTheText(textMsg, true);

            }
        }

        if (LevelTxt != null)
        {
            int levelNo = GameData.data.currentLevel + 1;
            LevelTxt.text = "LEVEL " + levelNo;
        }
    }

    void Update()
    {
        currentTimeSinceEnable += Time.deltaTime;

        // The fly-by launches once past 1.5 s; only after that can the else branch run, past 1.5 +
        // 0.5 = 2.0 s.
        if (currentTimeSinceEnable > timeToShowStageComplete && !hasLaunchedFlyby)
        {
            if (flyByEffect != null)
            {
                flyByEffect.SetActive(true);
                hasLaunchedFlyby = true;
            }

        }
        else if (currentTimeSinceEnable > timeToShowNextStage + timeToShowStageComplete)
        {
            if (!hasSetTheNextStage)
            {
                // The flag is set before the stage changes so SetNextStage runs once per showing,
                // even though this branch runs every frame.
                hasSetTheNextStage = true;
                GameData.data.SetNextStage();

                if (stageCompleteTxt != null)
                {
                    var stageNo = GameData.data.currentStage + 1;
                    var textMsg = "STAGE " + stageNo;

                    // This is read after SetNextStage, so it names the stage just entered; with 3
                    // stages, currentStage 2 gives stageNo 3, which equals Length and shows FINAL
                    // STAGE!.
                    if (GameData.data.currentStages != null && stageNo == GameData.data.currentStages.Length)
                    {
                        textMsg = "FINAL STAGE!";
                    }

                    if (stageCompleteScript != null)
                    {
                        stageCompleteScript.ShowTheText(textMsg, true);

                    }
                }
                // Checked after advancing, so the interstitial ad comes on entering stage index 1.
                if (GameData.data.currentStage == 1)
                {
                    GameData.data.ShowInterstitialAd();
                }
            }


            if (flyByScript != null && flyByScript.destroyed)
            {
                coroutine = dismissAndResetCoroutine(1.2f);
                StartCoroutine(coroutine);
            }
        }
    }

    IEnumerator dismissAndResetCoroutine(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        dismissAndReset();
    }

    void dismissAndReset()
    {
        flyByEffect.SetActive(false);
        // Zeroing the timer lets the next enable replay the whole timeline.
        currentTimeSinceEnable = 0f;
        GameData.data.ChangeGameState(GameState.ReadyToPlay);
    }

}
