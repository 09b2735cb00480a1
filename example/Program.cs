/*
 * Starts the game on the engine stand-in: dotnet run --project example -- [--seed N] [--joysticks N] [script]
 * The script is read from the file, or from standard input without one (see Game.cs for its lines).
 */
using System;
using System.IO;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int seed = 1, joysticks = 4;
            string path = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seed")
                {
                    seed = int.Parse(args[++i]);
                }
                else if (args[i] == "--joysticks")
                {
                    joysticks = int.Parse(args[++i]);
                }
                else
                {
                    path = args[i];
                }
            }
            string script = path == null ? Console.In.ReadToEnd() : File.ReadAllText(path);
            Game game = new Game(Console.Out, seed, joysticks);
            game.Play(script);
            return 0;
        }
    }
}
