// The example host: starts the game at its home screen and runs the loop at a steady frame time,
// taking one command a line from standard input until it ends:
//   tap NAME [N]          the N-th active button or toggle of that name (the first by default)
//   drag X1 Y1 X2 Y2      a touch from one screen point to another (x to the right, y upwards)
//   wait SECONDS          lets the loop run before the next command
//   show                  prints the screen
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        Host.Start();
        float waitUntil = 0;
        while (!(commands.IsCompleted && Time.time >= waitUntil))
        {
            if (Time.time >= waitUntil && commands.TryTake(out string line))
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
                Console.WriteLine("> " + line);
                switch (words.Length == 0 ? "" : words[0])
                {
                    case "tap":
                        if (!Host.Tap(words[1], words.Length > 2 ? (int)Number(2) : 1)) Console.WriteLine("no button " + words[1]);
                        break;
                    case "drag": Host.Drag(Number(1), Number(2), Number(3), Number(4)); break;
                    case "wait": waitUntil = Time.time + Number(1); break;
                    case "show": Console.Write(Host.Show()); break;
                    case "": break;
                    default: Console.WriteLine("commands: tap NAME [N], drag X1 Y1 X2 Y2, wait SECONDS, show"); break;
                }
                continue;
            }
            Engine.Frame(Host.FrameTime);
            Thread.Sleep((int)(Host.FrameTime * 1000));
        }
    }
}
