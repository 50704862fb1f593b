/*
 * Moves the object one screen height up as soon as it is enabled. Once delayTime has passed, it
 * slides the object back to its original position with a half-second iTween move. OnEnable records
 * that position and resets the flags, and OnDisable puts the object back there if it had been
 * raised.
 */
using UnityEngine;
using UnityEngine.UI;

public class DelayedVisibleOnEnable : MonoBehaviour
{
    public float delayTime = 0.5f;
    private float runningTime;
    private Vector3 OriginalPos;
    private bool hasLaunchedITween;
    private bool hasMovedUp;

    private void OnDisable()
    {
        if(hasMovedUp == true)
        {
            transform.position = OriginalPos;
        }
        hasMovedUp = false;
    }

    void OnEnable()
    {
        hasMovedUp = false;
        hasLaunchedITween = false;
        runningTime = 0;
        OriginalPos = transform.position;
    }

    void Update()
    {
        runningTime += Time.deltaTime;

        // Both comparisons are strict, so on a frame where runningTime exactly equals delayTime,
        // neither branch runs.
        if (runningTime > delayTime)
        {
            if(hasLaunchedITween == false)
            {
                hasLaunchedITween = true;
                // Raises the object again before starting the tween. This covers the case where
                // the first frame already passes delayTime (for example, delayTime 0) and the
                // raising branch never ran.
                transform.position = new Vector3(OriginalPos.x, OriginalPos.y + Screen.height, OriginalPos.z);
                iTween.MoveTo(gameObject, OriginalPos, 0.5f);
            }
        }
        else if (runningTime < delayTime)
        {
            if (hasMovedUp == false)
            {
                hasMovedUp = true;
                transform.position = new Vector3(OriginalPos.x, OriginalPos.y + Screen.height, OriginalPos.z);
            }
        }
    }

}
