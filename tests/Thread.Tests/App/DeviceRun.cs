using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Thread.Tests.App
{
    /// <summary>
    /// A phone with its own data folder: each Run starts the device program on it (as the README's start command
    /// does), feeds it the device user's commands and returns what it printed. Runs on the same phone keep its data,
    /// as restarting the app on a real phone does.
    /// </summary>
    internal sealed class DeviceRun
    {
        public string Home { get; } = Path.Combine(Path.GetTempPath(), "thread-phone-" + Guid.NewGuid().ToString("N"));

        public string Run(string script, bool ownServers = false) => Start(script, ownServers).Finish();

        /// <summary>
        /// Starts the device program with the whole script; the test can watch its output meanwhile. With ownServers
        /// it runs under its own start of the stand-in servers, as the README's start command does.
        /// </summary>
        public Running Start(string script, bool ownServers = false)
        {
            Directory.CreateDirectory(Home);
            var bin = AppContext.BaseDirectory;
            var root = new DirectoryInfo(bin);
            while (ownServers && !File.Exists(Path.Combine(root.FullName, "stubs", "with-servers.sh")))
            {
                root = root.Parent;
            }
            var start = new ProcessStartInfo(ownServers ? Path.Combine(root.FullName, "stubs", "with-servers.sh") : "dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Home
            };
            // The servers are built and run in the tests' own HOME; the device program gets the phone's.
            var device = new[] { "exec", "--runtimeconfig", bin + "Thread.Tests.runtimeconfig.json", "--depsfile", bin + "Thread.Tests.deps.json", bin + "AndroidDevice.dll" };
            foreach (var argument in ownServers ? new[] { "env", "HOME=" + Home, "dotnet" }.Concat(device) : device)
            {
                start.ArgumentList.Add(argument);
            }
            if (!ownServers)
            {
                start.Environment["HOME"] = Home;
            }
            var running = new Running(Process.Start(start));
            running.Process.StandardInput.Write(script.Replace("\r", ""));
            running.Process.StandardInput.Close();
            return running;
        }

        /// <summary>Another phone holding a copy of this phone's data, as when its backup is restored elsewhere.</summary>
        public DeviceRun Copy()
        {
            var copy = new DeviceRun();
            foreach (var file in Directory.GetFiles(Home, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(copy.Home, Path.GetRelativePath(Home, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return copy;
        }

        internal sealed class Running
        {
            private readonly StringBuilder _output = new StringBuilder();

            public Running(Process process)
            {
                Process = process;
                process.OutputDataReceived += (sender, e) =>
                {
                    lock (_output)
                    {
                        _output.Append(e.Data).Append('\n');
                    }
                };
                process.BeginOutputReadLine();
            }

            public Process Process { get; }

            public string Output
            {
                get { lock (_output) { return _output.ToString(); } }
            }

            public bool WaitFor(string text, int seconds = 60)
            {
                for (var end = DateTime.UtcNow.AddSeconds(seconds); !Output.Contains(text); System.Threading.Thread.Sleep(200))
                {
                    if (DateTime.UtcNow > end || Process.HasExited)
                    {
                        return Output.Contains(text);
                    }
                }
                return true;
            }

            public string Finish()
            {
                if (!Process.WaitForExit(300_000))
                {
                    Process.Kill(true);
                }
                Process.WaitForExit();
                return Output;
            }
        }

        /// <summary>The screens that the script's `show` commands printed, in order.</summary>
        public static string[] Shows(string output) =>
            output.Split("\n> ").Where(part => part.StartsWith("show\n")).Select(part => part.Substring(5)).ToArray();

        public static string SignIn(string user = "alice", string password = "alice-pass-1") =>
            $"tap Log in\nwait Sign in to Thread\ntype Username {user}\ntype Password {password}\ntap Sign in\n";

        public static string Pin(string pin) => string.Concat(pin.Select(digit => $"tap {digit}\n"));

        /// <summary>First sign-in's PIN setup: the PIN twice, then the setup flow's biometric page.</summary>
        public static string SetUpPin(string pin = "123456") =>
            $"wait Please setup a pincode.\n{Pin(pin)}{Pin(pin)}wait PIN has been set up\ntap Continue\nwait Skip for now\n";

        /// <summary>The hidden environment page's password: (day of the week + 1) x 7.</summary>
        public static string ConfigPassword => (((int)DateTime.Now.DayOfWeek + 1) * 7).ToString();

        /// <summary>Three taps on the landing screen's logo, then the password typed into the prompt.</summary>
        public static string OpenHiddenConfig(string password) =>
            $"tap thread_logo.svg\ntap thread_logo.svg\ntap thread_logo.svg\nwait Enter the config password\ntype Input {password}\ntap OK\n";

        /// <summary>Picks an environment on the hidden page; saving restarts the app to the landing screen.</summary>
        public static string ChooseEnvironment(string name) =>
            OpenHiddenConfig(ConfigPassword) + $"wait Environment Configuration\nselect {name}\ntap Save\nwait page: LandingScreenPage 30\n";

        /// <summary>A first sign-in through to the main page, biometrics skipped.</summary>
        public static string ToMainPage(string user = "alice", string password = "alice-pass-1") =>
            SignIn(user, password) + SetUpPin() + "tap Skip for now\nwait web:\n";

        /// <summary>The web app calls the app's bridge with the JSON message.</summary>
        public static string Js(string json) => $"js jsBridge.invokeAction {json}\n";

        /// <summary>The script the app evaluates in the web view to answer with the event and its JSON detail.</summary>
        public static string Dispatched(string eventName, string detail) =>
            $"window.dispatchEvent(new CustomEvent(\"{eventName}\", {{ detail: \"{detail.Replace("\"", "\\\"")}\"}}))";
    }
}
