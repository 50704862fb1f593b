/*
 * Shows GameData.data.coins in a child Text and pulses the object whenever the count changes. The
 * scale jumps to 1.3, then shrinks by 0.03 per frame until it is clamped back to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinInfo : MonoBehaviour
{
    public Text amountText;
    private int previousCoins;
    private float deltaScale = 0.03f;
    // Start is called before the first frame update
    void Start()
    {
        // Replaces any Text assigned in the inspector with the first child Text found, which may
        // be null.
        amountText = gameObject.GetComponentInChildren<Text>();
        if (amountText != null)
        {
            amountText.text = "" + GameData.data.coins;
        }
        previousCoins = GameData.data.coins;
    }

    // Update is called once per frame
    void Update()
    {
        if (previousCoins != GameData.data.coins)
        {
            previousCoins = GameData.data.coins;
            if (amountText != null)
            {
                amountText.text = "" + GameData.data.coins;
            }
            // From 1.3, the shrink takes ten frames (1.27, 1.24, ... 1.0). The clamp below catches
            // a float result that lands just under 1.
            transform.localScale = new Vector3(1.3f, 1.3f, 1f);
        }

        if (transform.localScale.x > 1f)
        {
            transform.localScale = new Vector3(transform.localScale.x - deltaScale, transform.localScale.y - deltaScale, transform.localScale.z);
            if (transform.localScale.x < 1f)
            {
                transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }
    }
}
