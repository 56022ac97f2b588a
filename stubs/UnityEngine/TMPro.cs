// Stand-in for TextMeshPro's UI text component: the text it shows; not TextMeshPro's code.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// A plain field in this stub; in TextMeshPro, text is a property whose setter marks the
        /// mesh for redraw.
        /// </summary>
        public string text;
    }
}
