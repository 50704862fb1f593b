/*
 * Turns a crate into a coin pickup: when a collider tagged "car" hits it, OnCollisionEnter adds
 * one coin, plays sound, optional haptics and a breaking effect, then starts WaitAndDestroy to
 * strip its physics and hide its mesh. From then on OnGUI draws a coin sprite flying from the
 * crate's screen position toward the top-right corner and destroys the GameObject once it arrives.
 * The amIcollected flag links the two paths and keeps a second hit from counting again.
 */
using Firebase.Analytics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BreakingCrate : MonoBehaviour
{
    public GameObject breakingEffect;
    bool amIcollected = false;

    IEnumerator coroutine;
    public bool stopDrawingSprite;
    public Texture coinSpriteTexture;
    bool hasSetUpInitialSprite = false;
    Vector2 targetPos;
    Vector2 stepsToMove = new Vector2();

    public float sizeOfSprite = 20;
    Rigidbody myRigidBody;
    BoxCollider myCollider;
    MeshRenderer myRenderer;
    /// <summary>
    /// Screen height divided by 800, so a 1600-pixel-high screen gives 2 and a starting sprite size
    /// of 40.
    /// </summary>
    float screenScaler = 1f;
    private void Start()
    {
        screenScaler = (Screen.height / 800f);
        sizeOfSprite = 20 * screenScaler;
        myRenderer = gameObject.GetComponent<MeshRenderer>();

        myRigidBody = gameObject.GetComponent<Rigidbody>();
        myCollider = gameObject.GetComponent<BoxCollider>();
    }
    void OnGUI()
    {
        // Draws the texture once, outside the top-left corner of the screen, before any collection
        // happens.
        if(!drawInitial)
        {
            GUI.DrawTexture(new Rect(-sizeOfSprite,-sizeOfSprite,sizeOfSprite,sizeOfSprite), coinSpriteTexture);
            drawInitial = true;

        }
        if (coinSpriteTexture != null && amIcollected && !stopDrawingSprite)
        {
            if (!hasSetUpInitialSprite)
            {
                hasSetUpInitialSprite = true;
                targetPos = Camera.main.WorldToScreenPoint(transform.position);
                // Each step covers 2% of the distance to the top-right corner and is fixed at
                // collection, e.g. from (960,540) on 1920x1080 at 60 fps it is (19.2,10.8) per
                // call.
                stepsToMove = new Vector2((Screen.width - targetPos.x) * 0.02f * Time.deltaTime * 60f, (Screen.height - targetPos.y) * 0.02f * Time.deltaTime * 60f);
            }
            else
            {
                targetPos = new Vector2(targetPos.x + stepsToMove.x, targetPos.y + stepsToMove.y);
                if (Vector2.Distance(targetPos, new Vector2(Screen.width, Screen.height)) < 100 || targetPos.y > Screen.height || targetPos.x > Screen.width)
                {
                    stopDrawingSprite = true;
                    Destroy(this.gameObject);
                }

                // Grows one pixel per OnGUI call, which Unity may make more than once a frame,
                // capped at twice the starting size.
                sizeOfSprite += 1f;
                if (sizeOfSprite > 40 * screenScaler)
                {
                    sizeOfSprite = 40 * screenScaler;
                }
            }
            // GUI rectangles count y from the top while screen points count it from the bottom,
            // hence the Screen.height flip.
            GUI.DrawTexture(new Rect(targetPos.x - sizeOfSprite  , Screen.height - targetPos.y - (sizeOfSprite*0.5f), sizeOfSprite, sizeOfSprite), coinSpriteTexture);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        print("crate collision!");
        // The amIcollected check keeps repeated contacts from adding more coins.
        if (collision.collider.tag == "car" && !amIcollected)
        {

            print("crate collision COLLECT!");
            amIcollected = true;

            GameData.data.SoundController.PlayBoxShatterSound();
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                if (LocalDataManager.Instance.HapticOn)
                {
                    Taptic.Light();
                }
            }
            GameData.data.IncreaseCoins(1);
            GameData.data.CollectCoinInStage(1);
            if (breakingEffect != null)
            {
                Instantiate(breakingEffect, new Vector3(transform.position.x, transform.position.y + 0.5f, transform.position.z), transform.rotation);

            }

            coroutine = WaitAndDestroy(.01f);
            StartCoroutine(coroutine);
        }
    }
    bool drawInitial=false;
    /// <summary>
    /// Removes only the physics and hides the mesh; the GameObject stays alive so OnGUI can keep
    /// animating the coin.
    /// </summary>
    IEnumerator WaitAndDestroy(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        Destroy(myRigidBody);
        Destroy(myCollider);
        if(myRenderer!=null)
        {
            myRenderer.enabled = false;
        }
    }

}
