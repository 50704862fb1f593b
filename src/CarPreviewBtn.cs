/*
 * Renders a snapshot of a preview car through a SnapshotCamera and draws it with immediate-mode
 * GUI, centred on this RectTransform's position. Start creates the camera and tries a first
 * snapshot. Update keeps asking GameData for the preview car for carIndex until one is found, then
 * snapshots it. Until a snapshot exists, OnGUI draws waittexture. After that, a locked car is
 * drawn as a half-transparent black silhouette built from the snapshot's alpha, and an unlocked
 * car as the snapshot itself.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Demo script that changes snapshot texture to a specific game object
/// </summary>
public class CarPreviewBtn : MonoBehaviour
{
    public GameObject objectToSnapshot;
    public int carIndex;

    [Header("Snapshot Camera OnGUI parameters")]

    public Color backgroundColor = Color.clear;
    public Vector3 position = new Vector3(0, 0, 0);
    public Vector3 rotation = new Vector3(345.8529f, 313.8297f, 14.28433f);
    public Vector3 scale = new Vector3(0.1f, 0.1f, 0.1f);

    private SnapshotCamera snapshotCamera;
    private Texture2D texture;

    public Texture2D waittexture;

    private GUIStyle currentStyle;

    private Texture2D black_shadow;

    void Start()
    {
        // Get new camera instance
        snapshotCamera = SnapshotCamera.MakeSnapshotCamera("Default", "Snapshot Camera");
        UpdatePreview();
    }

    void OnGUI()
    {
        // The explicit cast throws if this component's transform is not a RectTransform, so the
        // script has to sit on a UI element.
        var rect = (RectTransform)transform;
        if (texture != null)
        {
            if(!LocalDataManager.Instance.IsCarOpen(carIndex))
            {
                if(black_shadow == null)
                {
                    // The silhouette is built lazily on the first locked draw and then cached in
                    // black_shadow.
                    black_shadow = MakeBlackShadowTex();
                }
                // GUI coordinates grow downward from the top of the screen, so the y position is
                // flipped with Screen.height. The image is placed with 40% of its height above the
                // element's point and 60% below it.
                GUI.DrawTexture(new Rect(rect.position.x - texture.width * 0.5f, Screen.height - rect.position.y - texture.height * 0.4f, texture.width, texture.height), black_shadow);
            }
            else
            {
                GUI.backgroundColor = Color.clear;
                GUI.Box(new Rect(rect.position.x - texture.width * 0.5f, Screen.height - rect.position.y - texture.height * 0.4f, texture.width, texture.height), texture);
            }
            
        }
        else
        {
            if (waittexture != null)
            {
                GUI.DrawTexture(new Rect(rect.position.x- rect.rect.width * 0.5f, Screen.height - rect.position.y- rect.rect.height*0.5f, rect.rect.width, rect.rect.height), waittexture);
            }
        }
    }

    private Texture2D MakeBlackShadowTex()
    {
        Texture2D tex = new Texture2D(texture.width, texture.height);
        for (int x = 0;x < texture.width; x++)
        {
            for (int y = 0; y < texture.height; y++)
            {
                // Each pixel turns black at half the snapshot's alpha. For example, an opaque
                // pixel (alpha 1) becomes black at 0.5, and a fully transparent pixel stays
                // transparent.
                tex.SetPixel(x, y, new Color(0f, 0f, 0f, 0.5f * texture.GetPixel(x,y).a));
            }
        }
        tex.Apply();
        return tex;
    }

    public void UpdatePreview()
    {
        if (objectToSnapshot != null)
        {
            Destroy(texture);
            // The snapshot is square, 22% of the screen width. For example, a 1080 px wide screen
            // gives 237.6, which is truncated to 237 px.
            int size = (int)(Screen.width * 0.22f);
            texture = snapshotCamera.TakeObjectSnapshot(objectToSnapshot, backgroundColor, position, Quaternion.Euler(rotation), scale, size, size);
        }
    }

    private void Update()
    {
        // This polls every frame until GameData.data exists and returns a car. Once
        // objectToSnapshot is set, the condition fails and no more snapshots are taken here.
        if (objectToSnapshot == null && GameData.data != null) {
            objectToSnapshot = GameData.data.GetPreviewCar(carIndex);
            UpdatePreview();
        }
    }
}
