// The console host: does Unity's part and no more. Loads a scene (StartScreen unless named), then runs the commands
// read from standard input, one a line, until its end. Usage: Example [SCENE] [--seed N]
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = "StartScreen";
        int seed = Environment.TickCount;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--seed" && i + 1 < args.Length)
            {
                seed = int.Parse(args[++i]);
            }
            else
            {
                scene = args[i];
            }
        }
        Scenes.Register();
        if (!Host.Scenes.ContainsKey(scene))
        {
            Console.Error.WriteLine("no scene " + scene + "; the scenes: " + string.Join(", ", Host.Scenes.Keys));
            return 1;
        }
        UnityEngine.Random.InitState(seed);
        Console.WriteLine("seed " + seed);
        using (var commands = new Commands(Console.Out))
        {
            Host.LoadScene(scene);
            commands.Report();
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                commands.Run(line);
            }
        }
        return 0;
    }
}
