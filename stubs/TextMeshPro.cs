// Stand-in for TextMesh Pro (namespace TMPro), not the real package: a text component that keeps the
// text and draw order the scripts set; nothing is drawn.
namespace TMPro
{
    public class TextMeshPro : UnityEngine.Component
    {
        public string text;
        public int sortingOrder;
    }
}
