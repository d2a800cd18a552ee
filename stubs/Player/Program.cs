// The engine's player (stand-in): builds the scene, runs frames in real time at a fixed step, applies
// the input lines read from stdin at the start of a frame, prints the UI tree when asked, and on quit
// (or end of input) destroys the scene so that every OnDestroy runs.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
    static int holdFrames;
    static double holdUntil;

    public static int Main()
    {
        Scene.Build();
        PlayerLoop.StartPending();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            lines.Add("quit");
        }) { IsBackground = true }.Start();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; lines.Add("quit"); };

        var clock = Stopwatch.StartNew();
        for (long frame = 1; ; frame++)
        {
            while (holdFrames == 0 && clock.Elapsed.TotalSeconds >= holdUntil && lines.TryTake(out var line))
                if (!Apply(line.Trim(), clock.Elapsed.TotalSeconds)) return Quit();
            PlayerLoop.RunFrame();
            if (holdFrames > 0) holdFrames--;
            // When a frame runs late, ahead is negative and no sleep happens, so the following
            // frames run back to back until frame × FrameTime is past the clock again. Unity's
            // player does not run extra frames to catch up on lost time.
            var ahead = frame * PlayerLoop.FrameTime - clock.Elapsed.TotalSeconds;
            if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
    }

    static int Quit()
    {
        PlayerLoop.DestroyScene();
        return 0;
    }

    /// <summary>One input line; false on quit.</summary>
    static bool Apply(string line, double now)
    {
        int sp = line.IndexOf(' '), last = line.LastIndexOf(' ');
        string cmd = sp < 0 ? line : line[..sp], rest = sp < 0 ? null : line[(sp + 1)..].Trim();
        string head = last > sp ? line[(sp + 1)..last] : "", tail = line[(last + 1)..];
        string error = null;
        try
        {
            switch (cmd)
            {
                case "": break;
                case "key": PlayerLoop.PressKey(Enum.Parse<KeyCode>(rest, true)); break;
                case "hold": PlayerLoop.HoldKey(Enum.Parse<KeyCode>(rest, true), true); break;
                case "release": PlayerLoop.HoldKey(Enum.Parse<KeyCode>(rest, true), false); break;
                case "click": error = PlayerLoop.Click(rest); break;
                case "rclick": error = PlayerLoop.Click(rest, true); break;
                case "hover": error = PlayerLoop.Hover(rest); break;
                case "exit": error = PlayerLoop.Exit(rest); break;
                case "mouse": PlayerLoop.MoveMouse(Num(head), Num(tail)); break;
                case "drop": error = PlayerLoop.Drop(head, (int)Num(tail)); break;
                case "slider": error = PlayerLoop.SetSlider(head, Num(tail)); break;
                case "frames": holdFrames = (int)Num(rest); break;
                case "wait": holdUntil = now + Num(rest); break;
                case "print": Console.Write("== frame " + Time.frameCount + " ==\n" + PlayerLoop.Print(rest)); break;
                case "quit": return false;
                default: error = "unknown command: " + line; break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException)
        {
            error = "bad input: " + line;
        }
        if (error != null) Console.WriteLine("! " + error);
        return true;
    }

    static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}
