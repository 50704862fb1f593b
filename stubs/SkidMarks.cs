// Stand-in for the SkidMarks script (an outside script, not its code): it keeps the chained marks
// it is given and draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class SkidMarks : MonoBehaviour
{
    public struct Mark
    {
        public Vector3 position, normal;
        public float intensity;
        public int lastIndex;
    }

    public static SkidMarks Instance;
    public float MARK_WIDTH = 0.3f;
    public readonly List<Mark> marks = new List<Mark>();

    void Awake()
    {
        Instance = this;
    }

    // Adds a mark joined to the mark at lastIndex (-1: none) and returns the new mark's index.
    public int AddSkidMark(Vector3 position, Vector3 normal, float intensity, int lastIndex)
    {
        marks.Add(new Mark { position = position, normal = normal, intensity = intensity, lastIndex = lastIndex });
        return marks.Count - 1;
    }

    public void DrawTempSkidmark(int wheel, Vector3 from, Vector3 to)
    {
    }

    public void ClearAllSkidmarks()
    {
        marks.Clear();
    }
}
