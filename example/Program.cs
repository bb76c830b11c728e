using System;
using UnityEngine;

namespace Teltevel.Example
{
    /// <summary>
    /// Starts the game and reads one command a line from standard input until Exit or the end of
    /// the input, printing the screen after each.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var scene = GameScene.Build();
            scene.RunUntilIdle();
            Console.Write(scene.Describe());
            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line.Trim());
                if (!scene.Execute(line))
                {
                    Console.WriteLine(GameScene.Help);
                    continue;
                }
                scene.RunUntilIdle();
                Console.Write(scene.Describe());
            }
        }
    }
}
