namespace PluginFarSight
{
    /// <summary>
    /// This carries one screen read from the worker to the UI thread. A CursorPosition of -1 means
    /// no cursor.
    /// </summary>
    public class FarsightScreenResult
    {
        public string ScreenString { get; private set; }
        public int CursorPosition { get; private set; }

        public FarsightScreenResult(string p, int cursorPosition)
        {
            ScreenString = p;
            CursorPosition = cursorPosition;
        }
    }
}
