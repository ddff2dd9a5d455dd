using System;

namespace DorroVik
{
    /// <summary>Shows the wait cursor while a using block runs: <c>using (WaitCursor.InThisRegion) { ... }</c>.</summary>
    public static class WaitCursor
    {
        public static IDisposable InThisRegion
        {
            get { return new StackedCursorOverride(); }
        }
    }
}
