/*
 * Plays the particle systems one after another in array order, starting the next one each time
 * more than 0.2 s has built up, then wrapping back to the first.
 */
using UnityEngine;

public class RotatingParticleEffect : MonoBehaviour
{

    public ParticleSystem[] particleSystems;
    float deltaToLaunch = 0.2f;
    private float lastLaunchTime = 0f;
    int currentItem = 0;

    // Update is called once per frame
    void Update()
    {
        lastLaunchTime += Time.deltaTime;

        if(lastLaunchTime > deltaToLaunch)
        {
            // The timer restarts at zero, so any time over 0.2 s is dropped.
            lastLaunchTime = 0f;
            if(particleSystems != null)
            {
                if (currentItem < particleSystems.Length)
                {
                    particleSystems[currentItem].Play();
                }
            }
            currentItem++;
            if(currentItem >= particleSystems.Length)
            {
                currentItem = 0;
            }
        }
    }
}
