using System.IO;
using System.IO.Pipes;
using UnityEngine;

namespace Mibelia
{
    public static class GameProcessChanger
    {
        public const string LauncherProcessName = "MibevikLauncher";
        public const string GameProcessName = "Active";

        // Ask launcher to start Elder game
        public static void PipeSwitchToElderGame()
        {
            PipeMessageToLauncher("elder");
        }

        // Ask launcher to start Casual game
        public static void PipeSwitchToCasualGame()
        {
            PipeMessageToLauncher("casual");
        }

        /// <summary>
        /// Sends one line to the launcher over the local pipe "mibevikpipe". Connect has no
        /// timeout, so this blocks until the launcher is listening.
        /// </summary>
        static void PipeMessageToLauncher(string message)
        {
            using (NamedPipeClientStream pipeClient =
                new NamedPipeClientStream(".", "mibevikpipe", PipeDirection.Out))
            {
                pipeClient.Connect();
                try
                {
                    using (StreamWriter sw = new StreamWriter(pipeClient))
                    {
                        sw.AutoFlush = true;
                        sw.WriteLine(message);
                    }
                }
                catch (IOException e)
                {
                    Debug.LogError("ERROR: " + e.Message);
                }

                // Disposing the writer above already closes the pipe.
                pipeClient.Close();
            }
        }
    }
}
