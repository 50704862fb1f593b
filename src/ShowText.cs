/*
 * Shows a message on a UI Text and fades it out, or first slides two half-transparent copies in
 * from the screen edges. ShowTheText sets the text and picks the mode, then Update drives it. In
 * fade mode, Update lowers the alpha of the text, shadow and outline over showUntil seconds. In
 * slide mode, when the copies meet, they are removed, the fade starts unless doNotFadeOut is set,
 * and the original is shown opaque.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowText : MonoBehaviour
{
    public bool doNotFadeOut;
    float showUntil = 1.5f;
    float timeLeft = 1.5f;
    bool startedTransition = false;
    Text textComponent;
    bool fading = false;
    bool mSideanimation = false;
    GameObject mSideText1 = null;
    GameObject mSideText2 = null;

    Shadow s;

    Outline ol;

    // Use this for initialization
    void Start()
    {
        // Start overrides the 1.5 initializer, which only matters if ShowTheText runs before
        // Start.
        showUntil = 2.5f;
        textComponent = GetComponent<Text>();

        s = GetComponent<Shadow>();
        ol = GetComponent<Outline>();
    }

    void ShowAnimation()
    {
        fading = true;
        timeLeft = showUntil;

        textComponent.color = UnityEngine.Color.white;
        if (s != null) s.effectColor = UnityEngine.Color.black;
        if (ol != null) ol.effectColor = UnityEngine.Color.black;
    }

    void DeleteSideTextsIfAlive()
    {
        if (mSideText1 != null)
        {
            Destroy(mSideText1);
            mSideText1 = null;
        }
        if (mSideText2 != null)
        {
            Destroy(mSideText2);
            mSideText2 = null;
        }
    }

    void ShowSideAnimation()
    {
        DeleteSideTextsIfAlive();

        fading = false;
        textComponent.color = new UnityEngine.Color(1, 1, 1, 0);
        // Instantiate also copies this ShowText, so the clone's copy is disabled to keep it from
        // running its own Update; the clone is parented here and placed half a screen width left.
        mSideText1 = Instantiate(gameObject, transform);
        mSideText1.GetComponent<ShowText>().enabled = false;
        mSideText1.transform.localPosition = new Vector3(-Screen.width*0.5f,0,0);
        var text1 = mSideText1.GetComponent<Text>();
        text1.enabled = true;
        text1.color = new UnityEngine.Color(1,1,1,0.5f);

        // Cloning the first copy carries over its disabled script and half alpha.
        mSideText2 = Instantiate(mSideText1, transform);
        mSideText2.transform.localPosition = new Vector3(Screen.width*0.5f,0,0);

        mSideanimation = true;
        timeLeft = showUntil;
    }

    public void ShowTheText(string textToShow, bool sideAnimation = false)
    {
        // ShowTheText can be called before Start has run, so the components are fetched here if
        // missing.
        if(textComponent == null)
        {
            textComponent = GetComponent<Text>();
            s = GetComponent<Shadow>();
            ol = GetComponent<Outline>();
        }
        textComponent.text = textToShow;
        textComponent.resizeTextForBestFit = true;
        textComponent.enabled = true;

        if (sideAnimation)
        {
            ShowSideAnimation();
        }
        else
        {
            ShowAnimation();
        }
    }

    // Update is called once per frame
    void Update ()
    {
        if (fading)
        {
            timeLeft -= Time.deltaTime;
            if(timeLeft < 0)
            {
                fading = false;
                timeLeft = 0;
            }
            // Alpha is the fraction of time left, e.g. with showUntil 2.5, after 1 second it is
            // 1.5/2.5 = 0.6; the clamp above keeps it from going negative.
            textComponent.color = new UnityEngine.Color(1, 1, 1, timeLeft / showUntil);
            if(s != null) s.effectColor = new UnityEngine.Color(0, 0, 0, timeLeft / showUntil);
            if(ol != null) ol.effectColor = new UnityEngine.Color(0, 0, 0, timeLeft / showUntil);
        }

        if(mSideanimation)
        {
            var timescale = 60.0f;
            // Normalised to 60 fps: at a 1/60 s frame shiftspeed is 50, so copies move about 3000
            // units per second.
            var deltatimescaled = timescale * Time.deltaTime;
            var shiftspeed = 50.0f * deltatimescaled;
            // Only the left copy decides when the slide ends; both then snap to the centre.
            if (mSideText1.transform.localPosition.x < -1)
            {
                mSideText1.transform.localPosition = new Vector3(mSideText1.transform.localPosition.x + shiftspeed, 0,0);
            }
            else
            {
                mSideText1.transform.localPosition = new Vector3(0, 0, 0);
                mSideText2.transform.localPosition = new Vector3(0, 0, 0);
                mSideanimation = false;
                DeleteSideTextsIfAlive();
                if (!doNotFadeOut)
                {
                    ShowAnimation();
                }
                textComponent.color = new UnityEngine.Color(1, 1, 1, 1);
            }

            // The null check is needed because the branch above may have just destroyed this copy.
            if(mSideText2 != null && mSideText2.transform.localPosition.x > 1)
            {
                mSideText2.transform.localPosition = new Vector3(mSideText2.transform.localPosition.x - shiftspeed, 0, 0);
            }
        }
        
    }
}
