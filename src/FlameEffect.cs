/*
 * Sets exhaust and engine flame particle emission to full rates while GameData reports a left or
 * right turn, and to zero otherwise. Start and OnEnable zero both rates, so the flames stay off
 * until a turn is first detected. Update does nothing while GameData.data is null.
 */
using UnityEngine;

public class FlameEffect : MonoBehaviour
{
    public ParticleSystem[] ExhaustPipeFlames;
    public ParticleSystem[] EngineFlames;

    public float fullExhaustEmissionRate = 300;
    public float fullEngineEmissionRate = 150;

    // Start is called before the first frame update
    void Start()
    {
        SetEmissionRate(0f, 0f);
    }

    void OnEnable()
    {
        SetEmissionRate(0f, 0f);
    }

    // emit less particles if idle
    // Update is called once per frame
    void Update()
    {
        if (GameData.data != null)
        {
            if (GameData.data.IsTurningLeft() || GameData.data.IsTurningRight())
            {
                // The rates are written every frame, not only when the turning state changes.
                SetEmissionRate(fullExhaustEmissionRate, fullEngineEmissionRate);
            }
            else
            {
                SetEmissionRate(0f, 0f);
            }
        }
    }

    void SetEmissionRate(float newRateExhaust, float newRateEngine)
    {
        if (ExhaustPipeFlames != null)
        {
            for (int i = 0; i < ExhaustPipeFlames.Length; i++)
            {
                // EmissionModule is a struct that wraps the particle system. Setting rateOverTime
                // through this local copy changes the system itself, so nothing has to be written
                // back.
                var emission = ExhaustPipeFlames[i].emission;
                
                emission.rateOverTime = newRateExhaust;
            }
        }

        if (EngineFlames != null)
        {
            for (int i = 0; i < EngineFlames.Length; i++)
            {
                var emission = EngineFlames[i].emission;

                emission.rateOverTime = newRateEngine;
            }
        }
    }
}
