/*
 * Runs each console line as a host command until input ends or quit, then quits the engine.
 */
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] Args)
    {
        Host.Start();
        string Line;
        while ((Line = Console.In.ReadLine()) != null)
        {
            if (!Host.Command(Line))
                break;
        }
        EngineHost.Quit();
        return 0;
    }
}
