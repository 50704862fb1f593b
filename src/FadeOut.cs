/*
 * Acts as a loading overlay. When the child progress slider reaches 1, or startFadeOut is set from
 * outside, it hides the slider and fades the background and logo images. Once the background is
 * fully transparent, it destroys its own object.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeOut : MonoBehaviour
{
    public Image BGImg;
    public Image LogoBG;
    public Text LogoTxt;
    public float rateToFade = 0.02f;
    public Slider progressSlider;
    public bool startFadeOut;

    // Start is called before the first frame update
    void Start()
    {
        progressSlider = gameObject.GetComponentInChildren<Slider>();
        if (progressSlider != null)
        {
            progressSlider.value = 0f;
            progressSlider.gameObject.SetActive(true);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Assumes Start found a child Slider; this line reads it on every frame.
        if(progressSlider.value >= 1f)
        {
            startFadeOut = true;
        }

        if(startFadeOut == true)
        {
            progressSlider.gameObject.SetActive(false);
            // rateToFade is given per frame at 60 fps and scaled by deltaTime. The default 0.02
            // removes 1.2 alpha per second, so a fade from alpha 1 takes about 0.83 s.
            float step = (rateToFade * 60)*Time.deltaTime;
            // Only alpha is kept: the background is forced to black and the logo to white. LogoTxt
            // is not faded here.
            BGImg.color = new Color(0f,0f,0f,BGImg.color.a - step);
            LogoBG.color = new Color(1f, 1f, 1f, LogoBG.color.a - step);

            if(BGImg.color.a <= 0f)
            {
                Destroy(gameObject);
            }
        }
    }
}
