/*
 * Blows up a barrel once when an object tagged "car" hits it: plays the explosion sound, gives a
 * heavy haptic pulse on Android or iOS if haptics are on, spawns the effect half a unit higher,
 * then destroys the barrel.
 */
using Firebase.Analytics;
using UnityEngine;

public class ExplodingBarrel : MonoBehaviour
{
    public GameObject explodingEffect;
    bool amIhit=false;
    private void OnCollisionEnter(Collision collision)
    {
        print("exploding barrel collision!");
        if (collision.collider.tag == "car" && !amIhit)
        {
            print("Exploding barrel collision EXPLODE!");
            // Set before Destroy, which only takes effect at frame end, so later collisions in the
            // same frame cannot explode it again.
            amIhit = true;
            GameData.data.SoundController.PlayExplosionSound();
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                if (LocalDataManager.Instance.HapticOn)
                {
                    Taptic.Heavy();
                }
            if (explodingEffect != null)
            {
                Instantiate(explodingEffect, new Vector3(transform.position.x, transform.position.y + 0.5f, transform.position.z), transform.rotation);
            }
            Destroy(this.gameObject);

        }
    }
}
