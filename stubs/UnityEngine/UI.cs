// Stand-in for Unity's UI: Canvas, CanvasGroup, RectTransformUtility and UnityEngine.UI widgets (engine not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's canvas and UI widgets. A root screen-space canvas fits its RectTransform to
    /// the screen each frame, and the raycaster tests pointer positions against graphic rectangles
    /// through RectTransformUtility.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    // A root canvas in a screen space mode covers the screen, as Unity lays it out.
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);

        void OnEnable() { Fit(); }
        void LateUpdate() { Fit(); }

        void Fit()
        {
            RectTransform rt = transform as RectTransform;
            Camera cam = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
            if (rt == null || !isRootCanvas || renderMode == RenderMode.WorldSpace || (renderMode == RenderMode.ScreenSpaceCamera && cam == null))
                return;
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height) / scaleFactor;
            if (cam == null)
            {
                rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
                rt.localScale = Vector3.one * scaleFactor;
            }
            else
            {
                Vector3 c = cam.transform.position;
                rt.position = new Vector3(c.x, c.y, c.z + planeDistance);
                rt.localScale = Vector3.one * (2 * cam.HalfHeight(planeDistance) / Screen.height * scaleFactor);
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public static class RectTransformUtility
    {
        static Vector3 ScreenToWorld(RectTransform rect, Vector2 p, Camera cam)
        {
            return cam == null ? new Vector3(p.x, p.y, rect.position.z) : cam.ScreenToWorldPoint(new Vector3(p.x, p.y, rect.position.z - cam.transform.position.z));
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(ScreenToWorld(rect, screenPoint, cam));
            // Returns true for any point, unlike Unity, which returns false when the screen ray
            // misses the rectangle's plane.
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
        {
            Vector2 p = rect.InverseTransformPoint(ScreenToWorld(rect, screenPoint, cam));
            Rect r = rect.rect;
            return p.x >= r.xMin && p.x <= r.xMax && p.y >= r.yMin && p.y <= r.yMax;
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        static readonly Material theDefault = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
        Material theMaterial;
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public virtual Material material { get { return theMaterial != null ? theMaterial : theDefault; } set { theMaterial = value; } }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    /// <summary>
    /// Does nothing in this stub, so children are neither clipped nor filtered from raycasts,
    /// unlike Unity's Mask.
    /// </summary>
    public class Mask : UIBehaviour
    {
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public virtual bool IsInteractable() { return interactable && GetComponentsInParent<CanvasGroup>().All(g => g.interactable); }
    }

    // A click reaches onClick only while the button is active, enabled and interactable.
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Ignores which pointer button was used, unlike Unity, where only a left click invokes
        /// onClick.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
                onClick.Invoke();
        }
    }

    // Hits every active graphic with raycastTarget under the point in this object's canvas (seen by the root canvas's camera), last drawn first.
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = GetComponentsInParent<Canvas>().LastOrDefault();
            Camera cam = c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera;
            var hits = GetComponentsInChildren<Graphic>()
                .Where(g => g.enabled && g.raycastTarget && g.rectTransform != null && g.GetComponentsInParent<CanvasGroup>().All(cg => cg.blocksRaycasts)
                    && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam))
                .Reverse();
            foreach (Graphic g in hits)
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, screenPosition = eventData.position, worldPosition = g.transform.position });
        }
    }
}
