// The host: builds the menu scene, then runs the commands read from standard input, one a line
// (# starts a comment), printing what they show. The end of input ends the run.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Host.Register();
        Engine.LoadScene("menu");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var command = line.Split('#')[0].Trim();
            if (command.Length == 0) continue;
            Console.WriteLine("> " + command);
            Console.Write(Host.Run(command));
        }
    }
}
