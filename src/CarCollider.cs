/*
 * Passes each collision's tag and data on to the linked CarController3, doing nothing if none is
 * set.
 */
using UnityEngine;

public class CarCollider : MonoBehaviour
{
    public CarController3 carController;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnCollisionEnter(Collision collision)
    {
        if(carController!=null)
        {
            carController.CollideWithTag(collision.collider.tag, collision);
        }
    }
}
