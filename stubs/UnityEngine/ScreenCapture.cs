// Stand-in for Unity's ScreenCapture. Nothing is rendered here, so a capture writes no image: it
// only keeps the path asked for (lastCapturePath) and logs it.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static string lastCapturePath { get; private set; }

        public static void CaptureScreenshot(string filename)
        {
            lastCapturePath = filename;
            Debug.Log("ScreenCapture stand-in: no renderer, nothing captured for " + filename);
        }
    }
}
