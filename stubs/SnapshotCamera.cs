// Stand-in for the SnapshotCamera script (an outside script, not its code). It would render an
// object to a texture; no renderer runs here, so a snapshot is a texture of the asked size filled
// with the background colour.
using UnityEngine;

public class SnapshotCamera
{
    public static SnapshotCamera MakeSnapshotCamera(string layer, string name) => new SnapshotCamera();

    public Texture2D TakeObjectSnapshot(GameObject target, Color backgroundColor, Vector3 position, Quaternion rotation, Vector3 scale, int width, int height)
    {
        var texture = new Texture2D(width, height);
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                texture.SetPixel(x, y, backgroundColor);
        texture.Apply();
        return texture;
    }
}
