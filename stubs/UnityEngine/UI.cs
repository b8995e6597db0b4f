// A stand-in for Unity's UI module: the layout interfaces, an immediate layout rebuild, and the
// graphics that the banner dialogs bind (there is no renderer, so they only hold their values).
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutSelfController : ILayoutController
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Rebuilds the object's layout at once, horizontal then vertical, on its enabled layout
        /// components.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            var components = rect.gameObject.m_components.Where(c => c is not Behaviour b || b.isActiveAndEnabled).ToList();
            components.OfType<ILayoutElement>().ToList().ForEach(e => e.CalculateLayoutInputHorizontal());
            components.OfType<ILayoutController>().ToList().ForEach(c => c.SetLayoutHorizontal());
            components.OfType<ILayoutElement>().ToList().ForEach(e => e.CalculateLayoutInputVertical());
            components.OfType<ILayoutController>().ToList().ForEach(c => c.SetLayoutVertical());
        }
    }

    public class Image : EventSystems.UIBehaviour
    {
        [field: SerializeField]
        public Sprite sprite { get; set; }
        [field: SerializeField]
        public Color color { get; set; } = Color.white;
    }

    public class Text : EventSystems.UIBehaviour
    {
        [field: SerializeField]
        public string text { get; set; }
    }

    public class AspectRatioFitter : EventSystems.UIBehaviour
    {
        [field: SerializeField]
        public float aspectRatio { get; set; } = 1;
    }
}
