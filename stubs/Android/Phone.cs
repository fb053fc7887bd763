// Stand-in for the Android phone itself (part of the Mono.Android stand-in): its main thread, its log, what is open
// on its screen above the app (dialogs, prompts, the browser), its network switch and its fingerprint sensor.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;

namespace Android.App
{
    public static class Phone
    {
        private static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private static readonly List<Overlay> _overlays = new List<Overlay>();
        private static readonly List<string> _log = new List<string>();
        private static System.Threading.Thread _mainThread;
        private static int _pending;

        public static event Action<string> LogWritten;
        public static event Action<bool> NetworkChanged;

        /// <summary>Raised on the main thread after each work item, so the platform can bring the screen up to date.</summary>
        public static event Action MainThreadWorkDone;

        public static bool IsMainThread => System.Threading.Thread.CurrentThread == _mainThread;

        /// <summary>True while nothing is queued or running on the main thread.</summary>
        public static bool IsIdle => Volatile.Read(ref _pending) == 0;

        public static string DataDirectory
        {
            get
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android-device");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static void StartMainThread()
        {
            if (_mainThread != null)
            {
                return;
            }

            // The phone's documents folder, where the app keeps its database, always exists.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
            _mainThread = new System.Threading.Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
                foreach (var action in _queue.GetConsumingEnumerable())
                {
                    RunGuarded(action);
                    RunGuarded(MainThreadWorkDone);
                    Interlocked.Decrement(ref _pending);
                }
            }) { IsBackground = true, Name = "main" };
            _mainThread.Start();
        }

        private static void RunGuarded(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                Log("AndroidRuntime", "FATAL EXCEPTION: main " + e);
            }
        }

        public static void Post(Action action)
        {
            StartMainThread();
            Interlocked.Increment(ref _pending);
            _queue.Add(action);
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public static void Run(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
                if (error != null)
                {
                    throw error;
                }
            }
        }

        private static readonly List<Activity> _activities = new List<Activity>();

        /// <summary>The activities running, the one in front last.</summary>
        public static IReadOnlyList<Activity> Activities
        {
            get { lock (_activities) { return _activities.ToArray(); } }
        }

        /// <summary>
        /// What Android's activity manager does with an intent: an explicit one starts its activity, a VIEW intent
        /// starts the activity whose intent filter names the data's scheme, any other action (a settings screen) is
        /// opened by the system and shows in the log.
        /// </summary>
        public static void StartActivity(Intent intent)
        {
            Log("ActivityManager", "START " + intent);
            var type = intent.Component ?? (intent.Action == Intent.ActionView && intent.Data != null ? FindActivityFor(intent.Data.Scheme) : null);
            if (type == null)
            {
                return;
            }

            Post(() =>
            {
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                lock (_activities)
                {
                    _activities.Add(activity);
                }
                activity.PerformStart(null);
            });
        }

        private static Type FindActivityFor(string scheme) =>
            AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(IntentFilterAttribute), false)
                    .Cast<IntentFilterAttribute>().Any(f => f.DataScheme == scheme));

        internal static void Finished(Activity activity)
        {
            lock (_activities)
            {
                if (!_activities.Remove(activity))
                {
                    return;
                }
            }
            Post(activity.PerformStop);
        }

        /// <summary>
        /// Stops every running activity, in front first, and waits until the main thread is done; what the activities
        /// showed above the app goes with them.
        /// </summary>
        public static void StopAll()
        {
            foreach (var activity in Activities.Reverse())
            {
                activity.Finish();
            }
            Run(() => { });
            lock (_overlays)
            {
                _overlays.Clear();
            }
        }

        public static void Log(string source, string message)
        {
            var line = $"[{source}] {message}";
            lock (_log)
            {
                _log.Add(line);
            }
            LogWritten?.Invoke(line);
        }

        public static IReadOnlyList<string> LogLines
        {
            get { lock (_log) { return _log.ToArray(); } }
        }

        /// <summary>The network switch; like the fingerprint, it stays as set across app runs (airplane mode).</summary>
        public static bool NetworkOn => !File.Exists(Path.Combine(DataDirectory, "network-off"));

        public static void SetNetwork(bool on)
        {
            if (NetworkOn == on)
            {
                return;
            }

            var file = Path.Combine(DataDirectory, "network-off");
            if (on) File.Delete(file);
            else File.WriteAllText(file, "off");
            NetworkChanged?.Invoke(on);
        }

        /// <summary>Whether a fingerprint is enrolled; kept in the phone's data folder across app runs.</summary>
        public static bool FingerprintEnrolled
        {
            get => File.Exists(Path.Combine(DataDirectory, "fingerprint"));
            set
            {
                var file = Path.Combine(DataDirectory, "fingerprint");
                if (value) File.WriteAllText(file, "enrolled");
                else File.Delete(file);
            }
        }

        /// <summary>Raised when a finger touches the sensor: true when it matches the enrolled one.</summary>
        public static event Action<bool> SensorTouched;

        public static void TouchSensor(bool matches) => SensorTouched?.Invoke(matches);

        public static IReadOnlyList<Overlay> Overlays
        {
            get { lock (_overlays) { return _overlays.ToArray(); } }
        }

        public static void Open(Overlay overlay)
        {
            lock (_overlays)
            {
                _overlays.Add(overlay);
            }
        }

        public static void Close(Overlay overlay)
        {
            lock (_overlays)
            {
                _overlays.Remove(overlay);
            }
        }

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>
    /// Something shown on the screen above the app: a dialog, the loading indicator, the fingerprint prompt, the
    /// browser or the support messenger. The device user reads its texts, types into its inputs and taps its buttons;
    /// Back is what the hardware back button does while it is on top (null: nothing).
    /// </summary>
    public class Overlay
    {
        public string Kind { get; set; }
        public string Title { get; set; }
        public List<string> Texts { get; } = new List<string>();
        public List<OverlayInput> Inputs { get; } = new List<OverlayInput>();
        public List<OverlayButton> Buttons { get; } = new List<OverlayButton>();
        public Action Back { get; set; }
    }

    public class OverlayInput
    {
        public string Label { get; set; }
        public string Text { get; set; }
    }

    public class OverlayButton
    {
        public string Text { get; set; }
        public Action Tap { get; set; }
    }
}
