using System.Diagnostics;

namespace Mibelia
{
    /// <summary>
    /// Starts another program, for example the game itself again after a setting that needs a
    /// restart.
    /// </summary>
    public static class ApplicationStarter
    {
        public static void StartApplication(string exePath, string workingDirectory, string arguments)
        {
            try
            {
                Process.Start(new ProcessStartInfo(exePath, arguments) { WorkingDirectory = workingDirectory, UseShellExecute = false });
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError("Could not start " + exePath + ": " + e.Message);
            }
        }
    }
}
