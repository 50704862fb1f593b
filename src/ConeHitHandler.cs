/*
 * Pushes a cone away when a collider tagged "car" hits it. A force of 1000 is applied along the
 * line from the first contact point through the cone's centre, and the hit flags are updated.
 */
using UnityEngine;

public class ConeHitHandler : MonoBehaviour
{
    private Vector2 targetPos;
    private Vector2 stepsToMove;
    public float sizeOfSprite = 40f;
    private float screenScaler = 1f;
    private bool hasSetUpInitialSprite;
    private bool amIhit;
    public Texture hazardSpriteTexture;

    void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.tag == "car")
        {
            print("Add force to cone collision");
            float force = 1000f;
            Vector3 direction = collision.contacts[0].point - transform.position;
            // The raw vector points from the cone's centre to the contact point. Negating it
            // pushes the cone away from the side the car touched. The object needs a Rigidbody for
            // the next line.
            direction = -direction.normalized;
            GetComponent<Rigidbody>().AddForce(direction * force);
            amIhit = true;
            hasSetUpInitialSprite = false;
        }
    }
}
