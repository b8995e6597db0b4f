/*
 * Sizes a spacer element to the safe-area insets: per axis it sums the scaled insets of the
 * enabled sides and takes at least that axis's minimum margin. The same size goes to layout groups
 * as both minimum and preferred size with no flexibility. SetSize writes the size to sizeDelta
 * after collapsing anchorMax onto anchorMin, and drives those properties through the tracker.
 * Enabling, SetDirty and both layout passes run SetSize, and gizmos hatch the rect.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ZSafeAreaHelper
{
    [AddComponentMenu("Melsalia/Safe area/Safe area separator"), RequireComponent(typeof(RectTransform)), ExecuteInEditMode]
    public class SafeAreaSeparator : UIBehaviour, ILayoutElement, ILayoutSelfController
    {
        [Header("Safe area"), SerializeField]
        private bool m_hasLeftSafeArea;
        [SerializeField]
        private bool m_hasRightSafeArea;
        [SerializeField]
        private bool m_hasBottomSafeArea;
        [SerializeField]
        private bool m_hasTopSafeArea;

        [Header("Min margins"), SerializeField]
        private float m_minHorisontalMargin;
        [SerializeField]
        private float m_minVerticalMargin;

        private DrivenRectTransformTracker m_tracker;
        private RectTransform m_rectTransform;
        private Canvas m_rootCanvas;

        private Canvas rootCanvas
        {
            get
            {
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

        /// <summary>
        /// Example: left 44 and right 34 enabled with a horizontal minimum of 20 gives width 78;
        /// with neither side enabled the width is 20.
        /// </summary>
        private Vector2 size
        {
            get
            {
                var safeArea = Utils.GetScaledSafeAreaOffsets(this.transform, this.rootCanvas);
                var res = Vector2.zero;
                var min = new Vector2(m_minHorisontalMargin, m_minVerticalMargin);

                if (m_hasLeftSafeArea)
                {
                    res.x += safeArea.left;
                }
                if (m_hasRightSafeArea)
                {
                    res.x += safeArea.right;
                }
                if (m_hasBottomSafeArea)
                {
                    res.y += safeArea.bottom;
                }
                if (m_hasTopSafeArea)
                {
                    res.y += safeArea.top;
                }

                // Component-wise max applies each minimum to its own axis only.
                return Vector2.Max(res, min);
            }
        }


// ILayoutElement
        public float minWidth => size.x;

        /// <summary>
        /// Preferred equals minimum and flexible is zero, so layout groups give exactly this size.
        /// </summary>
        public float preferredWidth => minWidth;

        public float flexibleWidth => 0;

        public float minHeight => size.y;

        public float preferredHeight => minHeight;

        public float flexibleHeight => 0;

        public int layoutPriority => 0;

        /// <summary>
        /// Nothing to precompute; size is evaluated afresh on every property read.
        /// </summary>
        public void CalculateLayoutInputHorizontal()
        {
        }

        public void CalculateLayoutInputVertical()
        {
        }


// ILayoutSelfController
        public void SetLayoutHorizontal()
        {
            SetSize();
        }

        public void SetLayoutVertical()
        {
            SetSize();
        }

        public void SetDirty()
        {
            if (!IsActive())
            {
                return;
            }

            SetSize();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        private void SetSize()
        {
            // Skipped without a root canvas, since the inset scaling needs it.
            if (rootCanvas == null)
            {
                return;
            }

            m_tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaX | DrivenTransformProperties.SizeDeltaY);
            m_tracker.Add(this, rectTransform, DrivenTransformProperties.Rotation);
            m_tracker.Add(this, rectTransform, DrivenTransformProperties.AnchorMaxX | DrivenTransformProperties.AnchorMaxY);

            // With anchors collapsed to a point, sizeDelta is the actual rect size.
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = size;
        }

        private void OnDrawGizmos()
        {
            var rect = Utils.GetScreenRect(transform as RectTransform);

            Gizmos.color = Color.red;
            Utils.DrawRect(rect);

            Gizmos.color = new Color(1, 0, 0, 0.5f);
            // Rect.zero as the inner rect leaves the whole rect hatched, with line spacing taken
            // from the edges' distances to the world origin.
            Utils.DrawSafeAreaGrid(rect, Rect.zero, -45);
        }
    }
}
