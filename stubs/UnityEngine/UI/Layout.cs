// Stand-in for the UnityEngine.UI layout components: LayoutElement and the layout groups hold
// their settings; nothing is laid out. RectOffset is the padding that a layout group keeps.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        private RectOffset _padding = new RectOffset();

        public RectOffset padding { get { return _padding; } set { _padding = value ?? new RectOffset(); } }
    }

    public class HorizontalLayoutGroup : LayoutGroup { }
}

namespace UnityEngine
{
    public class RectOffset
    {
        public int left { get; set; }
    }
}
