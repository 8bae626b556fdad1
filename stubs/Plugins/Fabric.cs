// Stand-in for Fabric Crashlytics: crash and non-fatal reports are only logged.
using UnityEngine;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static void Crash() => Debug.Log("Crashlytics Crash (a test crash; nothing happens here)");
        public static void ThrowNonFatal() => Debug.Log("Crashlytics ThrowNonFatal");
    }
}
