// Stand-in for the camera helper program (not its code): only the part the game talks to. The
// helper (posenet.exe, or WebcamCapture.exe in cloud mode, started by PoseNetPoseDecoder) films the
// player and serves the poses found over a WebSocket on 127.0.0.1:24240, where PoseNetPoseDecoder
// reads them. This one serves the same socket and sends poses read from a file, no camera images,
// in the message PoseNetPoseDecoder parses (a 320 x 240 camera image, the keypoints in pixels):
//   {"image":{"width":320,"height":240},"poses":[{"score":1,"keypoints":[
//     {"part":"nose","score":1,"position":{"x":160,"y":60}}, ...17 keypoints]}, ...]}
// The file holds one pose a line, held for its seconds (see poses.txt). Each client that connects
// gets the frames from the file's start, --fps frames a second (default 15), and the file starts
// over at its end; with --once the frames stop at the end and the connection stays open, as when the
// helper sees nobody. The game sends nothing back.
//
//   PoseSource <pose file> [--fps 15] [--once]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

static class Program
{
    static readonly string[] Parts =
    {
        "nose", "leftEye", "rightEye", "leftEar", "rightEar", "leftShoulder", "rightShoulder", "leftElbow", "rightElbow",
        "leftWrist", "rightWrist", "leftHip", "rightHip", "leftKnee", "rightKnee", "leftAnkle", "rightAnkle",
    };

    static List<(double seconds, string message)> poses;
    static int fps = 15;
    static bool once;

    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("Usage: PoseSource <pose file> [--fps 15] [--once]");
            return 2;
        }
        for (int i = 1; i < args.Length; i++)
        {
            if (args[i] == "--fps") fps = int.Parse(args[++i]);
            else if (args[i] == "--once") once = true;
        }
        poses = File.ReadAllLines(args[0]).Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith("#")).Select(Parse).ToList();

        var server = new WebSocketServer("ws://127.0.0.1:24240");
        server.AddWebSocketService<Frames>("/");
        server.Start();
        Console.WriteLine("Serving " + poses.Count + " poses on ws://127.0.0.1:24240");
        // Runs until it is stopped (Ctrl+C).
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    /// <summary>A line: seconds, a name, then 17 x,y pairs for each person in the picture.</summary>
    static (double, string) Parse(string line)
    {
        var fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        var points = fields.Skip(2).Select(p => p.Split(',')).ToList();
        var people = new List<string>();
        for (int person = 0; person < points.Count / Parts.Length; person++)
        {
            var keypoints = Parts.Select((part, i) => "{\"part\":\"" + part + "\",\"score\":1,\"position\":{\"x\":" + points[person * Parts.Length + i][0] + ",\"y\":" + points[person * Parts.Length + i][1] + "}}");
            people.Add("{\"score\":1,\"keypoints\":[" + string.Join(",", keypoints) + "]}");
        }
        return (double.Parse(fields[0], CultureInfo.InvariantCulture), "{\"image\":{\"width\":320,\"height\":240},\"poses\":[" + string.Join(",", people) + "]}");
    }

    /// <summary>One connected client: its frames run on a thread of their own from the file's start.</summary>
    class Frames : WebSocketBehavior
    {
        volatile bool open;

        protected override void OnOpen()
        {
            open = true;
            Console.WriteLine("A client connected: sending the poses");
            new Thread(() =>
            {
                try
                {
                    do
                    {
                        foreach (var (seconds, message) in poses)
                        {
                            for (int frame = 0; frame < Math.Max(1, (int)Math.Round(seconds * fps)) && open; frame++)
                            {
                                Send(message);
                                Thread.Sleep(1000 / fps);
                            }
                        }
                    } while (!once && open);
                    if (open) Console.WriteLine("Sent all the poses; the connection stays open");
                }
                catch (InvalidOperationException) { } // the client left between two frames
            }) { IsBackground = true }.Start();
        }

        protected override void OnClose(CloseEventArgs e)
        {
            open = false;
            Console.WriteLine("The client left");
        }
    }
}
