// Stand-in for the Taptic haptics plug-in (a device, not its code): it logs each call.
using UnityEngine;

public static class Taptic
{
    public static bool tapticOn;
    public static void Light() => Debug.Log("Taptic Light");
    public static void Heavy() => Debug.Log("Taptic Heavy");
}
