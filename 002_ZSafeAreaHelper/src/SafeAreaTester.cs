/*
 * Simulates a device safe area in the editor: while it is active and enabled,
 * Utils.GetSafeAreaOffsets returns its four offsets instead of Screen.safeArea. When its values
 * change in the inspector, or it is disabled or destroyed, it marks every SafeAreaContainer and
 * SafeAreaSeparator in the scene dirty so they read the insets again. Its gizmo hatches the
 * simulated margins over the root canvas rect.
 */
using UnityEngine;

namespace ZSafeAreaHelper
{
    [AddComponentMenu("Melsalia/Safe area/Safe area tester"), ExecuteInEditMode]
    public class SafeAreaTester : MonoBehaviour
    {
        [SerializeField]
        private float m_leftSafeOffset;
        [SerializeField]
        private float m_rightSafeOffset;
        [SerializeField]
        private float m_bottomSafeOffset;
        [SerializeField]
        private float m_topSafeOffset;


        private Rect GetScreenRect()
        {
            // With no Canvas among the parents, the main camera's pixel rect stands for the
            // screen.
            var rootCanvas = (RectTransform)GetComponentInParent<Canvas>()?.rootCanvas?.transform;            
            if (rootCanvas == null)
            {
                return Camera.main.pixelRect;
            }

            return Utils.GetScreenRect(rootCanvas);
        }

        public SafeAreaOffsets safeAreaOffsets
        {
            get
            {
                return new SafeAreaOffsets(m_leftSafeOffset, m_rightSafeOffset, m_bottomSafeOffset, m_topSafeOffset);
            }
        }

        public void OnDisable()
        {
            Rebuild();
        }

        public void OnDestroy()
        {
            Rebuild();
        }

        public void OnValidate()
        {
            Rebuild();
        }

        private void Rebuild()
        {
            // Each component re-reads the insets in its own SetDirty, so both kinds must be
            // visited.
            foreach (var c in FindObjectsOfType<SafeAreaContainer>())
            {
                c.SetDirty();
            }

            foreach (var c in FindObjectsOfType<SafeAreaSeparator>())
            {
                c.SetDirty();
            }
        }

        private void OnDrawGizmos()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            var fullScreen = GetScreenRect();

            var min = fullScreen.min;
            var max = fullScreen.max;
            // Clamping keeps the green rect inside the screen with no negative size; e.g. screen x
            // 0..1000 with left 600 and right 600 gives min 600 and max 400, raised to 600, so
            // width 0.
            var safeAreaMin = min + new Vector2(m_leftSafeOffset, m_bottomSafeOffset);
            var safeAreaMax = max - new Vector2(m_rightSafeOffset, m_topSafeOffset);

            safeAreaMax = Vector2.Max(safeAreaMax, safeAreaMin);
            safeAreaMin = Vector2.Min(Vector2.Max(safeAreaMin, min), max);
            safeAreaMax = Vector2.Min(Vector2.Max(safeAreaMax, min), max);
            var safeArea = new Rect(safeAreaMin, safeAreaMax - safeAreaMin);

            Utils.DrawSafeAreaWithBorders(fullScreen, safeArea);
        }
    }
}
