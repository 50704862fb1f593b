/*
 * Drives the on-screen left/right buttons and the fade of the start-of-level tutorial and
 * objective text. The button handlers write the shared GameData.data pressing flags so that only
 * one direction is active at a time, while remembering which buttons are still held. Start gathers
 * the tutorial Images and Texts and finds ObjectiveText. ResetGameControlUI, also run on enable,
 * restores full opacity and picks the objective message. Update advances the timer only while the
 * game state is Playing, and otherwise forgets held buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameControlUI : MonoBehaviour
{
    /// <summary>
    /// Alpha lost per frame, not per second, so the fade length follows frame rate: from alpha 1 it
    /// takes 50 frames, under a second at 60 fps.
    /// </summary>
    float fadeOutDelta = 0.02f;
    float shownTutorialImagesSeconds = 0f;
    public GameObject[] TutorialImg = null;
    Image[] TutorialImages1 = null;
    Image[] TutorialImages2 = null;
    Text TutorialText1 = null;
    Text TutorialText2 = null;
    public Text objectiveText = null;

    /// <summary>
    /// Tracks which buttons are physically held, apart from the GameData flags, so that releasing
    /// one button can hand movement back to the other.
    /// </summary>
    bool isConstantRightPress = false;
    bool isConstantLeftPress = false;

    public void PressedLeftButton()
    {
        GameData.data.isPressingLeft = true;
        GameData.data.isPressingRight = false;
        isConstantLeftPress = true;
    }

    public void ReleasedLeftButton()
    {
        GameData.data.isPressingLeft = false;
        isConstantLeftPress = false;

        // Example: hold right, then press left, which clears the right flag; on releasing left,
        // right is still held, so its flag is set again.
        if (isConstantRightPress)
            GameData.data.isPressingRight = true;
    }

    public void PressedRightButton()
    {
        GameData.data.isPressingLeft = false;
        GameData.data.isPressingRight = true;
        isConstantRightPress = true;
    }

    public void ReleasedRightButton()
    {
        GameData.data.isPressingRight = false;
        isConstantRightPress = false;

        if (isConstantLeftPress)
            GameData.data.isPressingLeft = true;
    }



    /// <summary>
    /// Clears the shared flags so the player does not keep moving while this UI is disabled.
    /// </summary>
    private void OnDisable()
    {
        GameData.data.isPressingLeft = false;
        GameData.data.isPressingRight = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Tutorial parts are collected only when exactly two tutorial objects are assigned.
        if (TutorialImg != null && TutorialImg.Length == 2)
        {
            TutorialImages1 = TutorialImg[0].GetComponentsInChildren<Image>();
            TutorialImages2 = TutorialImg[1].GetComponentsInChildren<Image>();
            TutorialText1 = TutorialImg[0].GetComponentInChildren<Text>();
            TutorialText2 = TutorialImg[1].GetComponentInChildren<Text>();
        }

        GameObject objectiveTextGO = GameObject.Find("ObjectiveText");
        if (objectiveTextGO != null)
        {
            objectiveText = objectiveTextGO.GetComponent<Text>();
            ResetGameControlUI();
        }
    }

    private void OnEnable()
    {
        ResetGameControlUI();
    }

    public void ResetGameControlUI()
    {
        // The objective starts fading after 2 seconds and the tutorial after 3.
        shownTutorialImagesSeconds = 0f;
        isConstantRightPress = false;
        isConstantLeftPress = false;

        // TutorialImages2 is indexed with TutorialImages1's length, so both tutorial objects need
        // the same number of Image children.
        if (TutorialImages1 != null && TutorialImages1.Length > 0)
        {
            for (int i = 0; i < TutorialImages1.Length; i++)
            {
                TutorialImages1[i].color = new Color(1f, 1f, 1f, 1f);
                TutorialImages2[i].color = new Color(1f, 1f, 1f, 1f);
            }

            if (TutorialText1 != null)
                TutorialText1.color = new Color(1f, 1f, 1f, 1f);

            if (TutorialText2 != null)
                TutorialText2.color = new Color(1f, 1f, 1f, 1f);
        }

        if (objectiveText != null)
        {
            //Set the objective text
            GameObject breakingCrate = GameObject.Find("BreakingCrate");
            // The message depends only on whether an object named BreakingCrate exists in the
            // scene.
            if (breakingCrate != null)
                objectiveText.text = "Break all the\nboxes!";
            else
                objectiveText.text = "Collect all the\ncoins!";

            objectiveText.color = new Color(1f, 1f, 1f, 1f);
        }
    }

    private void Update()
    {
        if (GameData.data.gameState == GameState.Playing)
        {
            //Set the fade out on the tutorial in the beggining of the game
            shownTutorialImagesSeconds += Time.deltaTime;
            // The tutorial fade starts once more than 3 seconds of Playing time have passed, one
            // second after the objective's.
            if (shownTutorialImagesSeconds > 3 && TutorialImages1 != null && TutorialImages1.Length > 0)
            {
                for (int i = 0; i < TutorialImages1.Length; i++)
                {
                    if (TutorialImages1[i].color.a > 0)
                        TutorialImages1[i].color = new Color(1f, 1f, 1f, TutorialImages1[i].color.a - fadeOutDelta);
                    if (TutorialImages2[i].color.a > 0)
                        TutorialImages2[i].color = new Color(1f, 1f, 1f, TutorialImages2[i].color.a - fadeOutDelta);
                }
                if (TutorialText1 != null && TutorialText1.color.a > 0)
                    TutorialText1.color = new Color(1f, 1f, 1f, TutorialText1.color.a - fadeOutDelta);
                if (TutorialText2 != null && TutorialText2.color.a > 0)
                    TutorialText2.color = new Color(1f, 1f, 1f, TutorialText2.color.a - fadeOutDelta);
            }

            //Set the fade out on the objective text in the beggining of the game
            if (shownTutorialImagesSeconds > 2f && objectiveText != null && objectiveText.color.a > 0)
            {
                objectiveText.color = new Color(1f, 1f, 1f, objectiveText.color.a - fadeOutDelta);
                // The last step can overshoot, for example 0.01 − 0.02, so alpha is held at zero.
                if (objectiveText.color.a < 0)
                {
                    objectiveText.color = new Color(1f, 1f, 1f, 0);
                }
            }
        }
        else
        {
            // Outside Playing, remembered holds are dropped so that a later release cannot bring
            // back a stale direction.
            isConstantRightPress = false;
            isConstantLeftPress = false;
        }
    }
}
