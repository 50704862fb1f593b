/*
 * Shows the level label and a stage progress strip. UpdateLevelInfo runs on each enable. It writes
 * currentLevel plus one into the label and hides all three stage groups. It then shows only the
 * group whose size matches GameData.currentStages, with a completed marker switched on for each
 * passed stage.
 */
using UnityEngine;
using UnityEngine.UI;
public class LevelInfoUI : MonoBehaviour
{

    public GameObject Stages4;
    public GameObject Stages3;
    public GameObject Stages2;

    public GameObject[] CompletedStages4;
    public GameObject[] CompletedStages3;
    public GameObject[] CompletedStages2;

    public Text LevelNumberText;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void UpdateLevelInfo()
    {
        print("UpdateLevelInfo called");
        print("Stage is " + GameData.data.currentStage);
        if (LevelNumberText != null){
            // currentLevel is zero-based, so level 0 shows as LEVEL 1.
            int levelNumber = GameData.data.currentLevel + 1;
            LevelNumberText.text = "LEVEL " + levelNumber.ToString();
        }
        Stages2.SetActive(false);
        Stages3.SetActive(false);
        Stages4.SetActive(false);

        // A null currentStages, or a length other than 2, 3 or 4, leaves all three groups hidden.
        if(GameData.data.currentStages != null)
        {
            if(GameData.data.currentStages.Length == 2)
            {
                Stages2.SetActive(true);
                // Element 0 of each completed array is never switched; marker k is on once
                // currentStage is at least k. For example, with three stages and currentStage 1,
                // CompletedStages3[1] shows and CompletedStages3[2] is hidden; at currentStage 2
                // both show.
                if(GameData.data.currentStage >= 1)
                {
                    CompletedStages2[1].SetActive(true);
                }
                else
                {
                    CompletedStages2[1].SetActive(false);
                }
            }
            else if(GameData.data.currentStages.Length == 3)
            {
                Stages3.SetActive(true);

                if (GameData.data.currentStage >= 1)
                {
                    CompletedStages3[1].SetActive(true);
                }
                else
                {
                    CompletedStages3[1].SetActive(false);
                }
                if (GameData.data.currentStage >= 2)
                {
                    CompletedStages3[2].SetActive(true);
                }
                else
                {
                    CompletedStages3[2].SetActive(false);
                }
            }
            else if (GameData.data.currentStages.Length == 4)
            {
                Stages4.SetActive(true);

                if (GameData.data.currentStage >= 1)
                {
                    CompletedStages4[1].SetActive(true);
                }
                else
                {
                    CompletedStages4[1].SetActive(false);
                }
                if (GameData.data.currentStage >= 2)
                {
                    CompletedStages4[2].SetActive(true);
                }
                else
                {
                    CompletedStages4[2].SetActive(false);
                }
                if (GameData.data.currentStage >= 3)
                {
                    CompletedStages4[3].SetActive(true);
                }
                else
                {
                    CompletedStages4[3].SetActive(false);
                }
            }
        }
    }

    void OnEnable()
    {
        UpdateLevelInfo();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
