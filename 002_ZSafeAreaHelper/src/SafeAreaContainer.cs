/*
 * Keeps a child "Content" RectTransform inset from this rect's edges by safe-area margins.
 * Enabling, SetDirty and both layout passes run UpdateAnchors. UpdateAnchors sets each side's
 * margin to a minimum, raised to the scaled screen inset from Utils where that side is switched
 * on. It then stretches the content with those insets and, on any axis where this rect's anchors
 * meet, resizes this rect so the content keeps its previous size. m_previousArea carries the last
 * applied margins between calls so that content size can be recovered. Gizmos show the outer and
 * inner rects with hatching between them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ZSafeAreaHelper
{
    [AddComponentMenu("Melsalia/Safe area/Safe area container"), RequireComponent(typeof(RectTransform)), ExecuteInEditMode]
    public class SafeAreaContainer : UIBehaviour, ILayoutSelfController
    {
        /// <summary>
        /// Child that receives the insets; InitContent creates it when unset.
        /// </summary>
        [SerializeField]
        private RectTransform m_content;

        [Header("Left"), SerializeField]
        private bool m_hasLeftSafeArea;
        [SerializeField]
        private float m_minLeftMargin;

        [Header("Right"), SerializeField]
        private bool m_hasRightSafeArea;
        [SerializeField]
        private float m_minRightMargin;

        [Header("Bottom"), SerializeField]
        private bool m_hasBottomSafeArea;
        [SerializeField]
        private float m_minBottomMargin;

        [Header("Top"), SerializeField]
        private bool m_hasTopSafeArea;
        [SerializeField]
        private float m_minTopMargin;

        /// <summary>
        /// Margins applied by the last UpdateAnchors, subtracted from the current size to recover
        /// the content size before new margins are added; serialized, so it is saved along with the
        /// component.
        /// </summary>
        [SerializeField, HideInInspector]
        private SafeAreaOffsets m_previousArea = new SafeAreaOffsets(0, 0, 0, 0);

        /// <summary>
        /// Marks the content's anchors, pivot, position, size and rotation as driven by this
        /// component; cleared on disable.
        /// </summary>
        private DrivenRectTransformTracker m_tracker;
        private RectTransform m_rectTransform;
        private Canvas m_rootCanvas;

        private Canvas rootCanvas
        {
            get
            {
                // Stays null while no Canvas is among the parents, and is looked up again on each
                // read until one is found; UpdateAnchors does nothing while it is null.
                if (m_rootCanvas == null)
                {
                    m_rootCanvas = GetComponentInParent<Canvas>()?.rootCanvas;
                }

                return m_rootCanvas;
            }
        }

        protected override void OnEnable()
        {
            SetDirty();
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            m_tracker.Clear();
            base.OnDisable();
        }


        private RectTransform rectTransform
        {
            get
            {
                if (m_rectTransform == null)
                {
                    m_rectTransform = GetComponent<RectTransform>();
                }

                return m_rectTransform;
            }
        }

        private void InitContent()
        {
            // The child is created once only. A new child resets m_previousArea so the whole
            // current rect counts as content, and the nested UpdateAnchors finds m_content set and
            // does not come back here.
            if (m_content != null)
            {
                return;
            }

            var go = new GameObject();
            go.name = "Content";

            m_content = go.AddComponent<RectTransform>();

            m_content.SetParent(transform);
            m_content.localPosition = Vector3.zero;
            m_content.localScale = Vector3.one;
            m_content.localRotation = Quaternion.identity;

            m_previousArea = new SafeAreaOffsets(0, 0, 0, 0);
            UpdateAnchors();
        }

        /// <summary>
        /// Per-side margin: the minimum margin, raised to the scaled safe-area inset only on sides
        /// switched on; e.g. minimum left 10 with inset 44 gives 44 when enabled and 10 when not.
        /// </summary>
        private SafeAreaOffsets offsets
        {
            get
            {
                var safeArea = Utils.GetScaledSafeAreaOffsets(this.transform, this.rootCanvas);
                var min = new SafeAreaOffsets(m_minLeftMargin, m_minRightMargin, m_minBottomMargin, m_minTopMargin);

                if (m_hasLeftSafeArea)
                {
                    min.left = Mathf.Max(min.left, safeArea.left);
                }
                if (m_hasRightSafeArea)
                {
                    min.right = Mathf.Max(min.right, safeArea.right);
                }
                if (m_hasBottomSafeArea)
                {
                    min.bottom = Mathf.Max(min.bottom, safeArea.bottom);
                }
                if (m_hasTopSafeArea)
                {
                    min.top = Mathf.Max(min.top, safeArea.top);
                }

                return min;
            }
        }

        private void UpdateAnchors()
        {
            // The insets cannot be scaled without a root canvas, so nothing is changed.
            if (rootCanvas == null)
            {
                return;
            }

            InitContent();

            // Content size is the current size minus the last margins, floored at 0; e.g. width
            // 354 with previous left 44 and right 10 gives 300.
            var size = rectTransform.rect.size;
            size.x = Mathf.Max(0, size.x - m_previousArea.left - m_previousArea.right);
            size.y = Mathf.Max(0, size.y - m_previousArea.top - m_previousArea.bottom);

            m_tracker.Add(this, m_content, DrivenTransformProperties.AnchoredPositionX | DrivenTransformProperties.AnchoredPositionY);
            m_tracker.Add(this, m_content, DrivenTransformProperties.Pivot);
            m_tracker.Add(this, m_content, DrivenTransformProperties.SizeDeltaX | DrivenTransformProperties.SizeDeltaY);
            m_tracker.Add(this, m_content, DrivenTransformProperties.AnchorMinX | DrivenTransformProperties.AnchorMinY);
            m_tracker.Add(this, m_content, DrivenTransformProperties.AnchorMaxX | DrivenTransformProperties.AnchorMaxY);
            m_tracker.Add(this, m_content, DrivenTransformProperties.Rotation);


            var padding = offsets;
            var bottomLeftInset = new Vector2(padding.left, padding.bottom);
            var topRightInset = new Vector2(padding.right, padding.top);

            var sizeDelta = rectTransform.sizeDelta;
            // Only where anchors coincide on an axis is sizeDelta the rect's size, so the
            // container grows to content plus new margins; a stretched axis keeps the size its
            // parent gives and the content shrinks instead. With content 300 and new margins 44
            // and 10, sizeDelta.x becomes 354.
            if (rectTransform.anchorMin.x == rectTransform.anchorMax.x)
            {
                sizeDelta.x = offsets.left + offsets.right + size.x;
            }
            if (rectTransform.anchorMin.y == rectTransform.anchorMax.y)
            {
                sizeDelta.y = offsets.bottom + offsets.top + size.y;
            }
            rectTransform.sizeDelta = sizeDelta;

            // The content stretches over the whole container and its edges move in by the margins;
            // offsetMax is negated because it is measured from the top-right corner.
            m_content.anchorMin = Vector2.zero;
            m_content.anchorMax = Vector2.one;
            m_content.offsetMin = bottomLeftInset;
            m_content.offsetMax = -topRightInset;

            // Recorded so the next call can take these margins back out when recovering the
            // content size.
            m_previousArea = padding;
        }


        /// <summary>
        /// Either pass redoes the whole update, since one call sets both axes.
        /// </summary>
        public void SetLayoutHorizontal()
        {
            UpdateAnchors();
        }

        public void SetLayoutVertical()
        {
            UpdateAnchors();
        }

        public void SetDirty()
        {
            // Applies at once, then queues a layout rebuild so parents and layout passes see the
            // new size.
            if (!IsActive())
            {
                return;
            }

            UpdateAnchors();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        private void OnDrawGizmos()
        {
            // Red outlines this rect, green the rect inset by the current margins, and the hatch
            // fills the margin band between them.
            var fullScreen = Utils.GetScreenRect(transform as RectTransform);
            var safeArea = Utils.GetScreenRect(transform as RectTransform, offsets);

            Gizmos.color = Color.red;
            Utils.DrawRect(fullScreen);

            Gizmos.color = Color.green;
            Utils.DrawRect(safeArea);

            Gizmos.color = new Color(1, 0, 0, 0.5f);
            Utils.DrawSafeAreaGrid(fullScreen, safeArea, -45);
        }
    }
}
