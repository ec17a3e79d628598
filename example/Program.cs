// The start: the example's scene with the scripts named on the command line, stepped in real time
// until stopped (Ctrl+C). It prints the scripts' log and a line for each scene object that changed.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project example -- SCRIPT... (AvatarManager, AvatarSizeAndPos, BackgroundImageLoader, BackgroundCamera)");
    return 1;
}
ExampleScene.Build(args);
Console.WriteLine("application folder: " + AppDomain.CurrentDomain.BaseDirectory);
Stopwatch clock = Stopwatch.StartNew();
while (true)
{
    Engine.Step((float)clock.Elapsed.TotalSeconds);
    foreach (string line in ExampleScene.Changes())
    {
        Console.WriteLine(line);
    }
    Thread.Sleep(20);
}
