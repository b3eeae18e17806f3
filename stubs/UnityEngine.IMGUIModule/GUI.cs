// Stand-in for the Unity engine's immediate-mode GUI. There is no screen: a box's text goes to the
// console when it differs from what was shown the frame before.
namespace UnityEngine
{
    public static class GUI
    {
        private static string s_last;
        private static int s_lastFrame = -1;

        public static void Box(Rect position, string text)
        {
            // A box that was not drawn last frame has left the screen, so it shows again.
            if (text != s_last || s_lastFrame < Time.frameCount - 1)
            {
                System.Console.WriteLine("[screen] " + text.Replace("\n", "\n[screen] "));
            }
            s_last = text;
            s_lastFrame = Time.frameCount;
        }
    }
}
