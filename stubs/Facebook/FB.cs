// Stands in for the Facebook SDK (Facebook.Unity): initializes at once and logs app activations.
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        public static int ActivateAppCount;

        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            // Only counts and logs here; the SDK logs an app activation event with Facebook.
            ActivateAppCount++;
            Debug.Log("[FB] ActivateApp");
        }
    }
}
