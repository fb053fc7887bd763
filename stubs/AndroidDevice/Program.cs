// Stand-in for an Android phone running the app: starts MainActivity, then carries out the device user's commands
// read from standard input (see Device.Execute) and prints the screen and the device log to standard output.
using System;
using System.Linq;
using Android.App;

namespace AndroidDevice
{
    public static partial class Device
    {
        /// <summary>Starts the app as `am start -n .../Thread.Xamarin.Droid.MainActivity` would.</summary>
        public static void Launch() => Launch(typeof(Thread.Xamarin.Droid.MainActivity));
    }

    public static class Program
    {
        public static int Main()
        {
            Phone.LogWritten += line => Console.WriteLine(Shorten(line));
            Device.Launch();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                Console.WriteLine("> " + line);
                try
                {
                    var output = Device.Execute(line);
                    if (output != null)
                    {
                        Console.WriteLine(string.Join(Environment.NewLine, output.TrimEnd().Split('\n').Select(Shorten)));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.GetBaseException().Message);
                }
            }
            Device.Stop();
            return 0;
        }

        // Long lines (evaluated scripts, big texts) are cut in the printout; the device log keeps them whole.
        private static string Shorten(string line) => line.Length <= 300 ? line : $"{line.Substring(0, 300)}... ({line.Length} chars)";
    }
}
