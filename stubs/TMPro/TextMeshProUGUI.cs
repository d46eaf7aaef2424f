// Stand-in for TMPro.TextMeshProUGUI: a UI graphic holding its text.
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = "";
    }
}
