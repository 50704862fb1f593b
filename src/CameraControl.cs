/*
 * Follows the car each LateUpdate with smoothed motion, keeping a fixed offset, and switches to a
 * wider offset and slower smoothing once the game state is Success.
 */
using UnityEngine;

public class CameraControl : MonoBehaviour
{
    public Transform Car; // Referncia al coche
    public Vector3 offset = new Vector3(0f, 10f, 5f);
    public Vector3 celebrationOffset = new Vector3(10f, 20f, 0f);
    Vector3 velocity;
    public float SmoothingFactor = 0.01f;
    public float SmoothingFactorCelebration = 0.6f;
    
    public bool pauseFollowing;

    public bool isGarageCamera;
    
    void Start()
    {
      
    }
    void LateUpdate()
    {
        if (Car != null && !isGarageCamera)
        {

            Vector3 finalPos = Car.position + offset;
            float finalSf = SmoothingFactor;

            if(GameData.data.gameState==GameState.Success)
            {
                finalPos = Car.position + celebrationOffset;
                finalSf = SmoothingFactorCelebration;
            }

            if (!pauseFollowing)
            {
                // velocity persists between frames as SmoothDamp state; finalSf is the approximate
                // time to reach the target.
                transform.position = Vector3.SmoothDamp(transform.position, finalPos, ref velocity, finalSf);
                transform.LookAt(Car.position);
            }



        }

    }
}
