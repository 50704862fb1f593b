/*
 * Animates the health bar when GameData.carHealth drops. Each frame the reading is compared with
 * previousHealth, and a drop pops the bar to scale 1.15, turns the shine image fully red and shows
 * the damage indicator. The pop then shrinks by 0.03 per frame and the shine fades by 0.03 alpha
 * per frame. The indicator fades at 3 alpha per second, so from full it is gone after about a
 * third of a second.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthSlider : MonoBehaviour
{

    float deltaScale = 0.03f;
    private float previousHealth = 0f;
    public Image shineImage;
    public Image healthIndicator;
    // Use this for initialization
    void Start()
    {
        previousHealth = GameData.data.carHealth;
    }

    void UpdateDamageIndicator()
    {
        if(healthIndicator != null)
        {
            if(healthIndicator.color.a > 0)
            {
                float deltaAlpha = 3 * Time.deltaTime;
                float nextAlpha = healthIndicator.color.a - deltaAlpha;
                if(nextAlpha <= 0)
                {
                    nextAlpha = 0;
                }
                healthIndicator.color = new Color(1,1,1, nextAlpha);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // When health had reached zero and comes back, the baseline becomes 1: a higher health is
        // adopted by the next check, and a lower one counts as a hit and flashes.
        if (previousHealth <= 0 && GameData.data.carHealth > 0)
        {
            previousHealth = 1f;
        }

        if (previousHealth < GameData.data.carHealth)
        {
            previousHealth = GameData.data.carHealth;
        }

        if (previousHealth > GameData.data.carHealth)
        {
            if(healthIndicator != null)
            {
                healthIndicator.color = new Color(1, 1, 1, 1);
            }
            previousHealth = GameData.data.carHealth;
            transform.localScale = new Vector3(1.15f, 1.15f, 1);
            if(shineImage != null)
            {
                shineImage.color = new Color(1f, 0, 0, 1);
            }
        }

        if (transform.localScale.x > 1)
        {
            // From 1.15 this takes five frames; any undershoot below 1 is clamped back to 1.
            transform.localScale = new Vector3(transform.localScale.x - deltaScale, transform.localScale.y - deltaScale, transform.localScale.z);
            if (transform.localScale.x < 1)
            {
                transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }

        if (shineImage != null)
        {
            if(shineImage.color.a > 0)
            {
                shineImage.color = new Color(1f, 0, 0, shineImage.color.a - deltaScale);
                if(shineImage.color.a < 0)
                {
                    shineImage.color = new Color(1f, 0, 0, 0f);
                }
            }
        }

        UpdateDamageIndicator();
    }
}
