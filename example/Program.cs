// The start of the program: `dotnet run --project example` plays the game with commands read from
// standard input, one a line (see GameHost.Run).
using System;
using System.IO;

namespace Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            string dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
            // Without a file, PlayerPrefs last for this run only, so every plain start is a first launch.
            string playerPrefsFile = args.Length > 0 ? args[0] : null;
            using (GameHost host = new GameHost(dataFolder, playerPrefsFile))
            {
                host.Launch();
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string output = host.Run(line);
                    if (output.Length > 0)
                    {
                        Console.WriteLine(output);
                    }
                    if (line.Trim() == "quit")
                    {
                        return;
                    }
                }
                host.Quit();
            }
        }
    }
}
