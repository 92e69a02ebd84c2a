// Stands in for DoozyUI: notifications are prefabs from Resources shown under the scene's DoozyUI canvas.
using UnityEngine;

namespace DoozyUI
{
    public static class UIManager
    {
        public static UINotification ShowNotification(string notificationName, float lifetime = -1f)
        {
            GameObject prefab = Resources.Load<GameObject>(notificationName);
            if (prefab == null)
            {
                Debug.LogError("[UIManager] No notification prefab in Resources: " + notificationName);
                return null;
            }
            GameObject canvas = GameObject.Find("DoozyUI");
            GameObject go = canvas != null ? Object.Instantiate(prefab, canvas.transform) : Object.Instantiate(prefab);
            UINotification notification = go.GetComponent<UINotification>();
            if (notification == null)
            {
                notification = go.AddComponent<UINotification>();
            }
            notification.lifetime = lifetime;
            return notification;
        }
    }

    // Hides (destroys) itself when its lifetime, in unscaled seconds, runs out; a lifetime of zero or less keeps it.
    public class UINotification : MonoBehaviour
    {
        public float lifetime = -1f;

        public void HideNotification() { Destroy(gameObject); }

        void Update()
        {
            if (lifetime > 0f)
            {
                lifetime -= Time.unscaledDeltaTime;
                if (lifetime <= 0f)
                {
                    Destroy(gameObject);
                }
            }
        }
    }

    public class UIButton : MonoBehaviour
    {
    }
}
