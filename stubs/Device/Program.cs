// Stands in for the phone: the console loop that starts the app and reads the user's commands from standard input.
using System;
using System.IO;

namespace SelmeTia.Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataDir = Path.Combine(Environment.CurrentDirectory, "device");
            string appDir = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataDir = args[++i];
                }
                else if (args[i] == "--app" && i + 1 < args.Length)
                {
                    appDir = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("usage: SelmeTia.Device [--data DIR] [--app DIR]");
                    return 2;
                }
            }
            var phone = new Phone();
            try
            {
                phone.Start(dataDir, appDir);
            }
            catch (Exception ex)
            {
                Console.WriteLine("the app did not start: " + ex);
            }
            Console.Write(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                if (line == "quit" || line == "exit")
                {
                    break;
                }
                if (Console.IsInputRedirected)
                {
                    Console.WriteLine("> " + line);
                }
                Console.Write(phone.Do(line));
                Console.Out.Flush();
            }
            // quit or the end of the input switches the phone off and ends the program, whatever threads the app left running
            phone.Stop();
            Console.Out.Flush();
            Environment.Exit(0);
            return 0;
        }
    }
}
