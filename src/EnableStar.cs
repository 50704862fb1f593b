/*
 * Each frame, shows filledStar when GameData.data.currentCarUpgradeStatus is at least
 * thisStarIndex and hides it otherwise. SetActive is called only when the state actually changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnableStar : MonoBehaviour
{
    public int thisStarIndex;
    public GameObject filledStar;

    // Update is called once per frame
    void Update()
    {
        // For example, an upgrade status of 2 fills the stars with indices 0, 1 and 2.
        if(GameData.data.currentCarUpgradeStatus >= thisStarIndex)
        {
            if ((filledStar != null) && (filledStar.activeSelf == false))
            {
                filledStar.SetActive(true);
            }
        }
        else
        {
            if ((filledStar != null) && (filledStar.activeSelf == true))
            {
                filledStar.SetActive(false);
            }
        }
    }
}
