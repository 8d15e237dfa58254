using System;

namespace Fiddler
{
    internal static class FiddlerToolbar
    {
        /// <summary>
        /// Starts the WinConfig tool, which lifts the AppContainer loopback restriction for Immersive apps.
        /// </summary>
        internal static void LaunchWinConfig(object sender, EventArgs e)
        {
            Utilities.RunExecutable("EnableLoopback.exe", string.Empty);
        }
    }
}
