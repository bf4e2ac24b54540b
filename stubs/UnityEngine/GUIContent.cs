// Part of the Unity engine stand-in (stubs/UnityEngine): the text and tooltip of a GUI control.
namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; } = "";

        public string tooltip { get; set; } = "";
    }
}
