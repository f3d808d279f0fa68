// The start program: plays the game's part. It builds the world from a world file, loads the
// plug-ins as BepInEx would, then runs frames and takes one command a line from standard input or a
// script file.
using System;
using System.IO;

namespace GameHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string exeDir = AppContext.BaseDirectory;
            string world = Path.Combine(exeDir, "world.txt");
            string config = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
            string plugins = Path.Combine(exeDir, "BepInEx", "plugins");
            string script = null;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--world": world = value; i++; break;
                    case "--config": config = value; i++; break;
                    case "--plugins": plugins = value; i++; break;
                    case "--script": script = value; i++; break;
                    default:
                        System.Console.Error.WriteLine("usage: GameHost [--world FILE] [--config DIR] [--plugins DIR] [--script FILE]");
                        return 2;
                }
            }

            Session session = Session.Start(File.ReadAllText(world), config, plugins);
            TextReader input = script != null ? new StreamReader(script) : System.Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (script != null) System.Console.WriteLine("> " + line);
                if (!session.Run(line)) break;
            }
            session.Stop();
            return 0;
        }
    }
}
