// Stand-in for TextMeshPro's text components: they hold the text that the screen shows.
// Written here from the game's calls; it is not TextMeshPro's code.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
    }

    public class TMP_InputField : Behaviour
    {
        public string text = "";
    }
}
