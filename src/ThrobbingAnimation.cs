using System.Collections;
using UnityEngine;

/// <summary>
/// Pulses the object's scale by 0.15 in x and y on a looping 1.5 s punch.
/// </summary>
public class ThrobbingAnimation : MonoBehaviour
{

    private void Start()
    {
        StartPulsate();
    }

    /// <summary>
    /// Start and OnEnable both run on first activation; each request first stops the object's
    /// earlier tween, so only one pulse runs.
    /// </summary>
    private void OnEnable()
    {
        StartPulsate();
    }

    private void StartPulsate()
    {
        Hashtable ht = new Hashtable();
        ht.Add("amount", new Vector3(0.15f, 0.15f, 0f));
        ht.Add("time", 1.5f);
        ht.Add("loopType", "loop");
        iTween.Stop(this.gameObject);
        iTween.PunchScale(this.gameObject, ht);
    }
}
