// Stand-in for an Android phone's user: launches an activity as `am start` would, reads the screen and touches it
// (taps, typing, list selection, the back button, the fingerprint sensor, the network switch, web page script calls).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AWebView = Android.Webkit.WebView;

namespace AndroidDevice
{
    public static partial class Device
    {
        private static readonly ConditionalWeakTable<ImageSource, string> _streamNames = new ConditionalWeakTable<ImageSource, string>();
        private static int _commandStart;
        private static int _previousStart;

        public static void Launch(Type activity)
        {
            Phone.StartMainThread();
            Phone.StartActivity(new Intent(Android.App.Application.Context, activity));
            WaitIdle();
        }

        public static void Stop() => Phone.StopAll();

        /// <summary>The screen as `show` prints it.</summary>
        public static string Screen()
        {
            Mark();
            return ReadScreen();
        }

        /// <summary>Taps the top overlay's button, else the visible button, label, image or list item showing the text.</summary>
        public static void Tap(string text) => Act(() =>
        {
            var overlay = InputOverlay();
            if (overlay != null)
            {
                (overlay.Buttons.FirstOrDefault(b => b.Text == text) ?? throw Error($"the {overlay.Kind} has no button \"{text}\"")).Tap();
                return;
            }

            var item = Items().FirstOrDefault(i => i.Text == text && new[] { "label", "button", "image", "item" }.Contains(i.Kind)) ?? throw Error($"nothing shows \"{text}\"");
            if (item.Kind == "item")
            {
                ((SelectableItemsView)item.Element).SelectedItem = item.Data;
            }
            else if (!item.Element.IsEnabled)
            {
                throw Error($"\"{text}\" is disabled");
            }
            else if (item.Element is Button button)
            {
                ((IButtonController)button).SendClicked();
            }
            else
            {
                var view = item.Element;
                while (view != null && !view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    view = view.Parent as View;
                }
                (view ?? throw Error($"\"{text}\" does not respond to taps")).GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
            }
        });

        public static void Type(string field, string text) => TypeLine(field + " " + text);

        public static void Select(string text) => Act(() =>
        {
            var overlay = InputOverlay();
            if (overlay != null)
            {
                throw Error($"the {overlay.Kind} is in front");
            }
            var item = Items().FirstOrDefault(i => i.Kind == "item" && i.Text == text) ?? throw Error($"no list item \"{text}\"");
            ((SelectableItemsView)item.Element).SelectedItem = item.Data;
        });

        /// <summary>The hardware back button: the top overlay's Back, else the front activity's OnBackPressed.</summary>
        public static void Back() => Act(() =>
        {
            var overlay = InputOverlay();
            if (overlay != null)
            {
                overlay.Back?.Invoke();
                return;
            }
            (Phone.Activities.LastOrDefault() ?? throw Error("no app is running")).OnBackPressed();
        });

        /// <summary>The web page on screen calls OBJECT.METHOD(json) on a JavaScript interface the app added to its web view.</summary>
        public static void Js(string objectMethod, string json) => Step(() =>
        {
            var dot = objectMethod.IndexOf('.');
            AWebView web = null;
            Phone.Run(() => web = (Items().FirstOrDefault(i => i.Kind == "web") ?? throw Error("no web view on screen")).Web);
            web.CallJavascriptInterface(objectMethod.Substring(0, dot < 0 ? throw Error("js needs OBJECT.METHOD") : dot), objectMethod.Substring(dot + 1), json).Wait();
        });

        /// <summary>enroll | remove: the phone's enrolled fingerprint; ok | fail: a finger on the sensor; cancel: the prompt's Cancel.</summary>
        public static void Finger(string action) => Step(() =>
        {
            if (action == "enroll" || action == "remove")
            {
                Phone.FingerprintEnrolled = action == "enroll";
            }
            else if (action == "ok" || action == "fail")
            {
                Phone.TouchSensor(action == "ok");
            }
            else if (action == "cancel")
            {
                var cancel = Phone.Overlays.LastOrDefault(o => o.Kind == "fingerprint")?.Buttons.FirstOrDefault(b => b.Text == "Cancel");
                Phone.Run(cancel?.Tap ?? throw Error("no fingerprint prompt is open"));
            }
            else
            {
                throw Error("finger takes enroll, remove, ok, fail or cancel");
            }
        });

        public static void Network(bool on) => Step(() => Phone.SetNetwork(on));

        /// <summary>Waits until the screen, or a log line written since the previous command started, shows the text.</summary>
        public static bool Wait(string text, double seconds)
        {
            Mark();
            var from = _previousStart;
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!Phone.LogLines.Skip(from).Any(l => l.Contains(text)) && !ReadScreen().Contains(text))
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }
                System.Threading.Thread.Sleep(100);
            }
            WaitIdle();
            return true;
        }

        /// <summary>Runs one command line of the device program; returns what it prints (null: nothing), throws on errors.</summary>
        public static string Execute(string line)
        {
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            var split = rest.IndexOf(' ');
            switch (command)
            {
                case "show":
                    return Screen();
                case "tap":
                    Tap(rest);
                    break;
                case "type":
                    TypeLine(rest);
                    break;
                case "select":
                    Select(rest);
                    break;
                case "back":
                    Back();
                    break;
                case "js":
                    Js(split < 0 ? rest : rest.Substring(0, split), split < 0 ? "" : rest.Substring(split + 1));
                    break;
                case "finger":
                    Finger(rest);
                    break;
                case "network" when rest == "on" || rest == "off":
                    Network(rest == "on");
                    break;
                case "wait":
                    var cut = rest.LastIndexOf(' ');
                    var timed = double.TryParse(cut > 0 ? rest.Substring(cut + 1) : "", NumberStyles.Float, CultureInfo.InvariantCulture, out var given);
                    var text = timed ? rest.Substring(0, cut) : rest;
                    var seconds = timed ? given : 20;
                    return Wait(text, seconds) ? $"wait: \"{text}\" seen" : $"wait: timed out after {seconds} s waiting for \"{text}\"";
                default:
                    throw Error("unknown command: " + line);
            }
            return null;
        }

        /// <summary>Returns once the main thread has had nothing to do for a short moment (waits 10 s at most).</summary>
        public static void WaitIdle()
        {
            var idleSince = DateTime.UtcNow;
            var deadline = idleSince.AddSeconds(10);
            while (DateTime.UtcNow < deadline && DateTime.UtcNow - idleSince < TimeSpan.FromMilliseconds(300))
            {
                System.Threading.Thread.Sleep(10);
                if (!Phone.IsIdle)
                {
                    idleSince = DateTime.UtcNow;
                }
            }
        }

        // FIELD may hold spaces ("PWA URL:"), so the longest field name on screen that starts the line is the one meant.
        private static void TypeLine(string line) => Act(() =>
        {
            var overlay = InputOverlay();
            var fields = overlay != null
                ? overlay.Inputs.Select(i => (Name: i.Label, Set: (Action<string>)(t => i.Text = t)))
                : Items().Where(i => i.Kind == "entry" && i.Element.IsEnabled).Select(i => (Name: i.Text, Set: (Action<string>)(t => ((Entry)i.Element).Text = t)));
            var field = fields.Where(f => f.Name != null && (line == f.Name || line.StartsWith(f.Name + " "))).OrderByDescending(f => f.Name.Length).FirstOrDefault();
            (field.Set ?? throw Error($"no field to type into at \"{line}\""))(line.Substring(Math.Min(line.Length, field.Name.Length + 1)));
        });

        // The overlay in front that takes the device user's input; the loading indicator takes none.
        private static Overlay InputOverlay() => Phone.Overlays.LastOrDefault(o => o.Kind != "loading");

        private static void Act(Action action) => Step(() => Phone.Run(action));

        private static void Step(Action action)
        {
            Mark();
            action();
            WaitIdle();
        }

        private static void Mark()
        {
            _previousStart = _commandStart;
            _commandStart = Phone.LogLines.Count;
        }

        private static Exception Error(string message) => new InvalidOperationException(message);

        private static string ReadScreen()
        {
            var screen = new StringBuilder();
            Phone.Run(() =>
            {
                var page = Platform.CurrentPage;
                var title = string.IsNullOrEmpty(page?.Title) ? "" : $" \"{page.Title}\"";
                screen.AppendLine(page == null ? "page: (none)" : $"page: {page.GetType().Name}{title}{(Platform.IsModal ? " (modal)" : "")}");
                foreach (var item in Items())
                {
                    screen.AppendLine(item.Line);
                }
            });
            foreach (var overlay in Phone.Overlays)
            {
                screen.AppendLine($"overlay {overlay.Kind}: {Flat(overlay.Title)}");
                overlay.Texts.ForEach(t => screen.AppendLine("  text: " + Flat(t)));
                overlay.Inputs.ForEach(i => screen.AppendLine($"  input: \"{Flat(i.Label)}\" = \"{Flat(i.Text)}\""));
                overlay.Buttons.ForEach(b => screen.AppendLine("  button: " + Flat(b.Text)));
            }
            return screen.ToString();
        }

        private static string Flat(string text) => text?.Replace("\r", "").Replace("\n", "\\n");

        private static IEnumerable<Item> Items() => Platform.CurrentPage == null ? Enumerable.Empty<Item>() : Items(Platform.CurrentPage);

        // What the page shows, in order: visible labels, buttons, entries, editors, images, list items and web views.
        private static IEnumerable<Item> Items(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }

            var disabled = element is VisualElement { IsEnabled: false } ? " (disabled)" : "";
            switch (element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text ?? label.FormattedText?.ToString()):
                    yield return new Item("label", label.Text ?? label.FormattedText.ToString(), label);
                    break;
                case Button button:
                    yield return new Item("button", button.Text, button, disabled);
                    break;
                case Entry entry:
                    var shown = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    yield return new Item("entry", entry.Placeholder, entry) { Line = $"entry: \"{Flat(entry.Placeholder)}\" = \"{Flat(shown)}\"{disabled}" };
                    break;
                case Editor editor:
                    yield return new Item("editor", editor.Text, editor, disabled);
                    break;
                case Image image:
                    yield return new Item("image", ImageName(image.Source), image);
                    break;
                case WebView webView:
                    var web = (Platform.GetRenderer(webView) as WebViewRenderer)?.Control;
                    var cookies = Android.Webkit.CookieManager.Instance.Count;
                    yield return new Item("web", web?.Url, webView) { Web = web, Line = web == null ? "web: (no renderer)" : $"web: {web.Url ?? "(blank)"} (cookies: {cookies})" };
                    break;
                case ItemsView list:
                    foreach (var data in list.ItemsSource ?? new object[0])
                    {
                        yield return new Item("item", ItemText(list, data), list) { Data = data };
                    }
                    yield break;
            }
            foreach (var item in ((IElementController)element).LogicalChildren.SelectMany(Items))
            {
                yield return item;
            }
        }

        // A list item shows the labels of its ItemTemplate bound to the item.
        private static string ItemText(ItemsView list, object data)
        {
            var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(data, list) : list.ItemTemplate;
            var content = template?.CreateContent();
            if (!(content is View view))
            {
                return data?.ToString();
            }
            view.BindingContext = data;
            return string.Join(" ", Items(view).Where(i => i.Kind == "label").Select(i => i.Text));
        }

        private static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return FileName(file.File);
                case UriImageSource uri:
                    return FileName(uri.Uri?.OriginalString);
                case StreamImageSource stream:
                    return _streamNames.GetValue(stream, s =>
                    {
                        var read = stream.Stream(CancellationToken.None);
                        return read.Wait(1000) && read.Result != null ? $"stream ({read.Result.Length} bytes)" : "stream";
                    });
                default:
                    return source?.GetType().Name ?? "(none)";
            }
        }

        // resource://Namespace.Folder.name.svg names the embedded file name.svg.
        private static string FileName(string path)
        {
            var name = (path ?? "").Split('?')[0];
            var parts = (name = name.Substring(name.LastIndexOf('/') + 1)).Split('.');
            return name.Length > 0 && path.StartsWith("resource://") && parts.Length > 2 ? parts[parts.Length - 2] + "." + parts.Last() : name;
        }

        private record Item(string Kind, string Text, View Element, string Suffix = "")
        {
            public string Line { get; init; } = $"{Kind}: {Flat(Text)}{Suffix}";
            public object Data { get; init; }
            public AWebView Web { get; init; }
        }
    }
}
