using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The app's tests share static state (the database proxy, the IoC container), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Thread.Tests
{
    internal static class TestSetup
    {
        // Before any test code runs, HOME (and so the device data folder and the database) moves to a fresh
        // temporary folder, so tests never touch a developer's data. Documents exists on a phone and holds the
        // database (Constants.DatabasePath): without it the path would fall back to the current folder.
        [ModuleInitializer]
        internal static void UseFreshHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "thread-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                try
                {
                    Directory.Delete(home, true);
                }
                catch (IOException)
                {
                }
            };
        }
    }
}
