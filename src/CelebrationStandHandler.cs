/*
 * Raises the stand 0.1 units per frame until liftUp is reached and spins it one degree per frame
 * about y. Once half the lift is passed, it sets GameData.data.celebrationStandHasRisen. OnEnable
 * shows the level-complete effect, and SetCarUpgradeEffect swaps it for the upgrade effect.
 */
using UnityEngine;

public class CelebrationStandHandler : MonoBehaviour
{
    public float liftUp = 2.5f;
    private float currentLiftAmount;
    public GameObject LevelCompleteEffect;
    public GameObject CarUpgradedEffect;

    private void OnEnable()
    {
        LevelCompleteEffect.SetActive(true);
        CarUpgradedEffect.SetActive(false);
    }

    public void SetCarUpgradeEffect()
    {
        LevelCompleteEffect.SetActive(false);
        CarUpgradedEffect.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        if (currentLiftAmount < liftUp)
        {
            // The step is fixed per frame and is not scaled by time. With liftUp 2.5, the rise
            // takes about 25 frames, and the flag is set on the 13th frame, when 1.3 reaches 1.25.
            float step = 0.1f;
            currentLiftAmount += step;
            transform.position = new Vector3(transform.position.x, transform.position.y + step, transform.position.z);
            if (currentLiftAmount >= (liftUp*0.5f))
            {
                GameData.data.celebrationStandHasRisen = true;
            }
        }
        transform.Rotate(0f, 1f, 0f);
    }
}
