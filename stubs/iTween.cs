// Stand-in for the iTween tweening script (an outside script, not its code): real tweens run by
// the frame, with the calls src/ makes. A tween is a component on the object it moves.
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    enum Kind { Move, Shake, Punch }

    Kind kind;
    Vector3 from, to, amount, baseScale;
    float duration, elapsed;
    bool loop;
    static readonly System.Random shake = new System.Random();

    // Moves the object to the position over the time.
    public static void MoveTo(GameObject target, Vector3 position, float time) =>
        Launch(target, Kind.Move, new Hashtable { { "time", time } }).to = position;

    // Shakes the scale by up to "amount" for "time" seconds; "loopType" "loop" repeats.
    public static void ShakeScale(GameObject target, Hashtable args) => Launch(target, Kind.Shake, args);

    // Punches the scale out by "amount" and back over "time" seconds; "loopType" "loop" repeats.
    public static void PunchScale(GameObject target, Hashtable args) => Launch(target, Kind.Punch, args);

    // Ends every tween in the scene; a shake or punch gives the scale back.
    public static void Stop()
    {
        foreach (var tween in FindObjectsOfType<iTween>()) tween.End();
    }

    // Ends the object's tweens, as Stop() does.
    public static void Stop(GameObject target)
    {
        foreach (var tween in target.GetComponents<iTween>()) tween.End();
    }

    static iTween Launch(GameObject target, Kind kind, Hashtable args)
    {
        // Another scale tween already running on the object keeps the scale it started from.
        var running = target.GetComponents<iTween>().FirstOrDefault(t => t.kind != Kind.Move);
        var tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.from = target.transform.position;
        tween.amount = args.ContainsKey("amount") ? (Vector3)args["amount"] : Vector3.zero;
        tween.duration = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
        tween.loop = "loop".Equals(args["loopType"]);
        tween.baseScale = running != null ? running.baseScale : target.transform.localScale;
        return tween;
    }

    void End()
    {
        if (kind != Kind.Move) transform.localScale = baseScale;
        enabled = false;
        Destroy(this);
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(elapsed / duration);
        if (kind == Kind.Move)
        {
            transform.position = Vector3.Lerp(from, to, t);
        }
        else
        {
            float fade = 1f - t;
            var offset = kind == Kind.Shake
                ? new Vector3(Shake(amount.x), Shake(amount.y), Shake(amount.z)) * fade
                : amount * (Mathf.Sin(t * Mathf.PI * 4f) * fade);
            transform.localScale = baseScale + offset;
        }
        if (elapsed < duration) return;
        if (loop) { elapsed = 0f; if (kind != Kind.Move) transform.localScale = baseScale; }
        else End();
    }

    static float Shake(float range) => (float)(shake.NextDouble() * 2.0 - 1.0) * range;
}
