/*
 * Shows a loading screen while the scene at build index 1 loads in the background. Start finds the
 * child slider and starts StartLoading, which waits 0.1 s before calling LoadSceneAsync. Update
 * then mirrors the load progress on the slider and spins rotatingImage at 200 degrees per second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class LoadingScreen : MonoBehaviour
{
    public Image rotatingImage;

    private AsyncOperation asyncLoading;
    bool isrunning;
    public Slider progressSlider;
    private float waited;

    // Use this for initialization
    void Start()
    {
        progressSlider = gameObject.GetComponentInChildren<Slider>();
        isrunning = true;
        StartCoroutine(StartLoading());
        if (progressSlider != null)
        {
            progressSlider.value = 0;
        }
    }

    void Update()
    {
        if (asyncLoading != null)
        {

            if (progressSlider != null)
            {
                Debug.Log("PROGRESS: " + asyncLoading.progress);

                progressSlider.value = asyncLoading.progress;

                // Unity's progress value reaches 0.9 when loading is done and only activation
                // remains, so 0.9 counts as finished and scene activation is allowed.
                if (asyncLoading.isDone || progressSlider.value >= 0.9f)
                {
                    waited += Time.deltaTime;
                    asyncLoading.allowSceneActivation = true;
                }
            }
        }

        if (rotatingImage)
        {
            rotatingImage.transform.Rotate(new Vector3(0, 0, -200) * Time.deltaTime);
        }
    }

    private void OnApplicationPause(bool isPaused)
    {
        print("LoadingScreen OnApplicationPause: " + isPaused.ToString());
        // Pause and resume are passed on to the IronSource SDK while this screen exists.
        IronSource.Agent.onApplicationPause(isPaused);
    }

    IEnumerator StartLoading()
    {
        isrunning = true;
        yield return new WaitForSeconds(0.1f);
        asyncLoading = SceneManager.LoadSceneAsync(1);
        Debug.Log("asyncLoading started");
        yield return asyncLoading;
        
        Debug.Log("Loading complete");
    }
}
