/*
 * Plays a fly-by banner. On enable, the image is made transparent, the main camera's CameraControl
 * following is paused and the camera position is recorded. Each Update, the image scrolls left,
 * wrapping to the right edge after passing x 0. Its alpha rises to 1, holds for timeOfFullyVisible
 * seconds, then falls to 0. While the alpha rises, the camera is pushed along z by an accumulating
 * camMove. While it falls, the camera eases toward the car's follow position. At alpha 0,
 * following resumes and destroyed stops further updates until the next enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlyByEffect : MonoBehaviour
{
    public Image flyByImage;
    public float timeOfFullyVisible = 1f;
    private float timeBeenFully = 0f;

    public bool goingUp = true;
    public float moveSpeed = 20f;
    public float alphaSpeed = 0.01f;

    private Camera cameraObj;
    private CameraControl camControl;
    /// <summary>
    /// camMove accumulates and is added to the camera's z every frame, so the camera moves faster
    /// and faster.
    /// </summary>
    private float camMove; // current amount camera is moved
    public float camSpeed = 0.3f;

    private Vector3 origCamPos;

    public bool destroyed;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    void OnEnable()
    {
        // If flyByImage is unassigned, all setup is skipped, including the camera lookup.
        // Otherwise a camera tagged MainCamera must exist, or GetComponent is called on null.
        if(flyByImage != null)
        {
            flyByImage.color = new Color(1f, 1f, 1f, 0f);
            timeBeenFully = 0f;
            goingUp = true;

            cameraObj = Camera.main;
            camControl = cameraObj.GetComponent<CameraControl>();
            if (camControl != null)
            {
                camControl.pauseFollowing = true;
            }
            origCamPos = cameraObj.transform.position;
            camMove = 0f;

            destroyed = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        bool endIt = false;

        if (!destroyed)
        {
            // At 60 fps with camSpeed 0.3, this adds 0.3 per frame. The camera then moves 0.3,
            // 0.6, 0.9 and so on further each frame.
            camMove += Time.deltaTime * 60 * camSpeed;

            if (flyByImage != null)
            {
                float newXPos = flyByImage.transform.position.x - (moveSpeed * 60 * Time.deltaTime);
                if (newXPos < 0)
                {
                    // Once the image passes the left edge (x below 0), it jumps back to the right
                    // edge of the screen.
                    newXPos = Screen.width;
                }
                flyByImage.transform.position = new Vector3(newXPos, flyByImage.transform.position.y, flyByImage.transform.position.z);

                if (goingUp)
                {
                    float newAlpha = flyByImage.color.a;
                    // alphaSpeed is given per frame at 60 fps. The default 0.01 adds 0.6 alpha per
                    // second, so fading in from 0 takes about 1.7 s.
                    newAlpha += (alphaSpeed * 60)*Time.deltaTime;
                    if (newAlpha > 1f)
                    {
                        newAlpha = 1f;

                        // The hold time only counts frames where the alpha would go past 1, so the
                        // hold starts after the fade-in ends.
                        timeBeenFully += Time.deltaTime;
                        if (timeBeenFully > timeOfFullyVisible)
                        {
                            goingUp = false;

                            if (cameraObj != null)
                            {
                                // Mirrors the camera's z around the recorded position. For
                                // example, an original z of 0 and a current z of 12 moves the
                                // camera to -12. The camMove push below still applies in this same
                                // frame.
                                cameraObj.transform.position = new Vector3(cameraObj.transform.position.x, cameraObj.transform.position.y, origCamPos.z - (cameraObj.transform.position.z - origCamPos.z));
                            }
                        }
                    }
                    flyByImage.color = new Color(1f, 1f, 1f, newAlpha);

                    if (cameraObj != null)
                    {
                        cameraObj.transform.position = new Vector3(cameraObj.transform.position.x, cameraObj.transform.position.y, cameraObj.transform.position.z + camMove);
                    }
                }
                else
                {
                    float newAlpha = flyByImage.color.a;
                    newAlpha -= (alphaSpeed * 60) * Time.deltaTime;
                    if (newAlpha < 0f)
                    {
                        newAlpha = 0f;
                        endIt = true;
                    }
                    flyByImage.color = new Color(1f, 1f, 1f, newAlpha);

                    if (cameraObj != null)
                    {
                        Vector3 finalCamPos = cameraObj.transform.position;
                        if (camControl != null)
                        {
                            // The target is the car's position plus CameraControl's offset.
                            // Without a CameraControl, the target is the camera's own position, so
                            // the camera stays where it is.
                            finalCamPos = camControl.Car.position + camControl.offset;
                        }

                        // x and y snap to the target, while z closes 10% of the remaining gap per
                        // frame. For example, target z -10 and camera z 0 gives -10 - 0.9 × (-10 -
                        // 0) = -1.
                        cameraObj.transform.position = new Vector3(finalCamPos.x, finalCamPos.y, finalCamPos.z - (0.9f * (finalCamPos.z - cameraObj.transform.position.z)));
                    }
                }
            }

            if (endIt)
            {
                if (camControl != null)
                {
                    // Hands the camera back to CameraControl. destroyed stays true until OnEnable
                    // resets it.
                    camControl.pauseFollowing = false;
                }
                destroyed = true;
            }
        }
    }
}
