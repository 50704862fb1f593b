using UnityEngine;

/// <summary>
/// The UI canvas tagged "uicanvas": shows the screen that matches GameData's game state and hides
/// the others. The fade-out screen is the loading cover and removes itself.
/// </summary>
public class UIHandler : MonoBehaviour
{
    public GameObject mFadeOutScreen;
    public GameObject mMainMenuScreen;
    public GameObject mGarageScreen;
    public GameObject mGameControlsScreen;
    public GameObject mStageSuccessScreen;
    public GameObject mLevelSuccessScreen;
    public GameObject mCrashScreen;

    public void GameStateChanged()
    {
        GameState state = GameData.data.gameState;

        mMainMenuScreen.SetActive(state == GameState.MainMenu);
        mGarageScreen.SetActive(state == GameState.Garage);
        mGameControlsScreen.SetActive(state == GameState.ReadyToPlay || state == GameState.Playing);
        mStageSuccessScreen.SetActive(state == GameState.StageSuccess);
        mLevelSuccessScreen.SetActive(state == GameState.Success);
        mCrashScreen.SetActive(state == GameState.GameOver);
    }

    public SuccessUI GetSuccessUIScript()
    {
        return mLevelSuccessScreen.GetComponent<SuccessUI>();
    }
}
