// A stand-in for Unity's RectTransform, Canvas, Camera, Screen and Gizmos. There is no renderer:
// gizmo lines are kept with their colour for the host to read, and the host sets the screen.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The rect is the parent's rect between the anchors plus sizeDelta, placed so that the pivot
    /// sits anchoredPosition away from the anchors' reference point, as Unity documents.
    /// </summary>
    public class RectTransform : Transform
    {
        [SerializeField]
        private Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 m_pivot = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 m_sizeDelta = new Vector2(100, 100);
        [SerializeField]
        private Vector2 m_anchoredPosition;

        public Vector2 anchorMin { get => m_anchorMin; set => m_anchorMin = value; }
        public Vector2 anchorMax { get => m_anchorMax; set => m_anchorMax = value; }
        public Vector2 pivot { get => m_pivot; set => m_pivot = value; }
        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }
        public Vector2 anchoredPosition { get => m_anchoredPosition; set => m_anchoredPosition = value; }

        private Rect parentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        public Rect rect
        {
            get
            {
                var size = parentRect.size * (m_anchorMax - m_anchorMin) + m_sizeDelta;
                return new Rect(-m_pivot * size, size);
            }
        }

        private Vector2 anchorReference => parentRect.min + parentRect.size * (m_anchorMin + (m_anchorMax - m_anchorMin) * m_pivot);

        public override Vector3 localPosition
        {
            get => parent is RectTransform ? new Vector3(anchorReference.x + m_anchoredPosition.x, anchorReference.y + m_anchoredPosition.y, base.localPosition.z) : base.localPosition;
            set
            {
                base.localPosition = value;
                m_anchoredPosition = (Vector2)value - anchorReference;
            }
        }

        public Vector2 offsetMin
        {
            get => m_anchoredPosition - m_sizeDelta * m_pivot;
            set
            {
                var offset = value - offsetMin;
                m_sizeDelta = m_sizeDelta - offset;
                m_anchoredPosition = m_anchoredPosition + offset * (Vector2.one - m_pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_anchoredPosition + m_sizeDelta * (Vector2.one - m_pivot);
            set
            {
                var offset = value - offsetMax;
                m_sizeDelta = m_sizeDelta + offset;
                m_anchoredPosition = m_anchoredPosition + offset * m_pivot;
            }
        }
    }

    /// <summary>
    /// A root canvas spans the screen as an overlay canvas does: one unit is one pixel.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public Canvas rootCanvas => GetComponentsInParents().Last();

        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);

        private IEnumerable<Canvas> GetComponentsInParents()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (t.gameObject.GetComponent<Canvas>() is Canvas canvas)
                {
                    yield return canvas;
                }
            }
        }

        private void OnEnable()
        {
            if (rootCanvas == this)
            {
                var rectTransform = (RectTransform)transform;
                rectTransform.anchorMin = rectTransform.anchorMax = rectTransform.pivot = new Vector2(0.5f, 0.5f);
                rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
                rectTransform.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            }
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);

        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
    }

    /// <summary>
    /// Set by the host, as the device would.
    /// </summary>
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static Rect safeArea { get; set; } = new Rect(0, 0, 1080, 1920);
    }

    public static class Gizmos
    {
        public static readonly List<(Vector3 from, Vector3 to, Color color)> lines = new List<(Vector3, Vector3, Color)>();

        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
            lines.Add((from, to, color));
        }
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0,
        AnchoredPositionX = 1,
        AnchoredPositionY = 2,
        AnchorMinX = 4,
        AnchorMinY = 8,
        AnchorMaxX = 16,
        AnchorMaxY = 32,
        SizeDeltaX = 64,
        SizeDeltaY = 128,
        Pivot = 256,
        Rotation = 512,
    }

    /// <summary>
    /// The editor's lock on driven properties: there is no editor, so it records nothing.
    /// </summary>
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
        }

        public void Clear()
        {
        }
    }
}
