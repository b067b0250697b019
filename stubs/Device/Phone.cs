// Stand-in for the Android phone that runs TalveTia: it launches the head's MainLauncher activity, runs the app
// on one UI thread, takes a person's inputs (taps, typing, menu, back, map and pin taps, GPS, sleep) and shows
// the current screen as text, through the head's renderers where one is exported.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using TextView = Android.Widget.TextView;

namespace TalveTia.Device
{
    public sealed class Phone
    {
        private readonly UiThread _ui;
        private readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> _renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        private readonly List<(string Text, Action Tap)> _shown = new List<(string, Action)>();
        private (string Title, string Message, string[] Buttons, TaskCompletionSource<string> Answer)? _alert;
        private (Map Map, Pin Pin, AView Window)? _infoWindow;
        private global::Android.App.Activity _activity;

        /// <summary>A phone whose app keeps its files in dataDirectory (a fresh folder gives a first run).</summary>
        public Phone(string dataDirectory)
        {
            DeviceHost.DataDirectory = dataDirectory;
            DeviceHost.Opened.Clear();
            DeviceHost.Gps = null; // a phone starts with its GPS off
            DeviceHost.Alert = (title, message, buttons) =>
            {
                var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                _alert = (title, message, buttons, answer);
                return answer.Task;
            };
            _ui = new UiThread();
        }

        public List<string> Opened => DeviceHost.Opened;

        /// <summary>Launches the app as Android does: the MainLauncher activity's OnCreate.</summary>
        public string Start()
        {
            Xamarin.Essentials.Preferences.Set(TalveTia.Utils.AdManager.AD_SERVICE_URL_KEY, AdService.Start());
            var type = typeof(TalveTia.Droid.MainActivity).Assembly.GetTypes().First(t =>
                t.GetCustomAttributes<global::Android.App.ActivityAttribute>().Any(a => a.MainLauncher));
            _ui.Invoke(() =>
            {
                _activity = (global::Android.App.Activity)Activator.CreateInstance(type);
                Call("OnCreate", (object)null);
            });
            return Idle();
        }

        private void Call(string method, params object[] arguments) => _activity.GetType()
            .GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(_activity, arguments);

        /// <summary>Runs one input line; returns the screen once the app is idle.</summary>
        public string Send(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap": _ui.Invoke(() => Tap(arg)); break;
                case "type": _ui.Invoke(() => Type(arg)); break;
                case "menu": _ui.Invoke(Menu); break;
                case "back": _ui.Invoke(Back); break;
                case "map": _ui.Invoke(() => MapTap(arg)); break;
                case "pin": _ui.Invoke(() => PinTap(arg)); break;
                case "gps":
                    // The position is set directly, as "lat lon" or "off", unlike a real GPS,
                    // which reports fixes over time.
                    DeviceHost.Gps = arg == "off" ? ((double, double)?)null : (Number(arg, 0), Number(arg, 1));
                    break;
                // Only OnPause runs, unlike Android, which also calls OnStop once the screen goes
                // off.
                case "sleep": _ui.Invoke(() => Call("OnPause")); break;
                default: return "unknown command: " + line + "\n";
            }
            return Idle();
        }

        public string Idle()
        {
            _ui.WaitIdle(waitingForUser: () => _alert != null);
            return Screen();
        }

        private static double Number(string text, int index) =>
            double.Parse(text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[index], CultureInfo.InvariantCulture);

        /* The screen */

        public string Screen() => _ui.Invoke(() =>
        {
            _shown.Clear();
            var text = new StringBuilder();
            var app = Application.Current;
            var page = app == null ? null : Application.CurrentPageOf(app);
            if (page != null)
            {
                if (NavigationPage.GetTitleView(page) is View titleView)
                {
                    Print(titleView, 0, text);
                }
                foreach (var item in page.ToolbarItems)
                {
                    var name = string.IsNullOrEmpty(item.Text) ? SourceName(item.IconImageSource) : item.Text;
                    Show(text, 0, $"[toolbar: {name}]", name, item.Activate);
                }
                Print(app.MainPage, 0, text);
            }
            // The info window is dropped once its map is no longer visible, so returning to that
            // map shows no window.
            if (_infoWindow is var (shownOn, _, _) && !Visible<Map>(app.MainPage).Contains(shownOn)) _infoWindow = null; // its map left the screen
            if (_infoWindow is var (map, pin, window) && window != null)
            {
                text.AppendLine("info window:");
                PrintNative(window, 1, text, () => map.SendInfoWindowClicked(pin));
            }
            if (_alert is var (title, message, buttons, answer))
            {
                _shown.Clear(); // an alert takes every tap until it is answered
                text.AppendLine($"alert: {title}");
                text.AppendLine("  " + message);
                foreach (var button in buttons)
                {
                    Show(text, 1, $"[{button}]", button, () => { _alert = null; answer.SetResult(button); });
                }
            }
            return text.ToString();
        });

        private void Show(StringBuilder text, int depth, string line, string name, Action tap)
        {
            text.Append(' ', depth * 2).AppendLine(line);
            _shown.Add((name, tap));
        }

        private void Print(Element element, int depth, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var tap = TapOf(element);
            switch (element)
            {
                case Page _ when element.LogicalChildren.Count == 0:
                    return;
                case Label label:
                    var shown = RenderedText(label) ?? LabelText(label);
                    if (!string.IsNullOrWhiteSpace(shown)) Show(text, depth, shown.Trim(), shown.Trim(), tap);
                    return;
                case Button button:
                    var buttonName = string.IsNullOrEmpty(button.Text) ? "(image: " + SourceName(button.ImageSource) + ")" : button.Text;
                    Show(text, depth, $"[{buttonName}]", buttonName, button.SendClicked);
                    return;
                case ImageButton imageButton:
                    var imageName = SourceName(imageButton.Source);
                    Show(text, depth, $"[(image: {imageName})]", imageName, imageButton.SendClicked);
                    return;
                case InputView entry:
                    var value = entry.GetType().GetProperty("Text")?.GetValue(entry) as string;
                    var placeholder = entry.GetType().GetProperty("Placeholder")?.GetValue(entry) as string;
                    value = string.IsNullOrEmpty(value) ? placeholder : value;
                    Show(text, depth, $"[entry: {value}]", value, tap ?? (() => entry.Focus()));
                    return;
                case Map map:
                    text.Append(' ', depth * 2).AppendLine("(map)");
                    foreach (var pin in map.Pins)
                    {
                        Show(text, depth + 1, $"(pin: {pin.Label})", pin.Label, null);
                    }
                    return;
                case WebView web:
                    var source = (web.Source as UrlWebViewSource)?.Url;
                    Show(text, depth, $"(web: {source})", source, tap);
                    return;
            }
            var image = element.GetType().GetProperty("Source")?.GetValue(element) as ImageSource;
            if (image != null && element is View)
            {
                var name = SourceName(image);
                Show(text, depth, $"(image: {name})", name, tap);
            }
            var inner = element is Frame || element is Cell || element is ListView ? depth + 1 : depth;
            foreach (var child in element.LogicalChildren.ToList())
            {
                Print(child, inner, text);
            }
        }

        private string RenderedText(Label label)
        {
            if (!_renderers.TryGetValue(label, out var renderer))
            {
                renderer = Platform.CreateRendererWithContext(label, _activity);
                _renderers.Add(label, renderer);
            }
            return (renderer as LabelRenderer)?.Control?.Text;
        }

        private static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        private static string SourceName(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            _ => null,
        };

        private void PrintNative(AView view, int depth, StringBuilder text, Action windowTap)
        {
            if (view is TextView textView && !string.IsNullOrEmpty(textView.Text))
            {
                AView row = view;
                while (row != null && !row.Clickable) row = row.Parent as AView;
                Show(text, depth, textView.Text, textView.Text, row != null ? (Action)(() => row.CallOnClick()) : windowTap);
            }
            if (view is AViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    PrintNative(group.GetChildAt(i), depth, text, windowTap);
                }
            }
        }

        /* Inputs */

        // What a tap on the element runs: its own or its nearest ancestor's gesture, AddCommand effect or list row.
        private static Action TapOf(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                var current = e;
                if (current is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer gesture)
                {
                    return () => gesture.SendTapped(view);
                }
                if (AiForms.Effects.AddCommand.GetCommand(current) != null)
                {
                    return () => AiForms.Effects.AddCommand.Tap(current);
                }
                if (current is Cell cell && cell.Parent is ListView list)
                {
                    return () => list.NotifyRowTapped(list.Cells.ToList().IndexOf(cell), cell);
                }
                if (current is VisualElement { InputTransparent: true } && current.Parent != null)
                {
                    // an input-transparent view passes the tap to the nearest view under it that takes taps
                    var under = current.Parent.LogicalChildren.TakeWhile(c => c != current).OfType<View>()
                        .LastOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                    if (under != null) return () => under.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(under);
                }
            }
            return null;
        }

        private void Tap(string name)
        {
            Screen();
            // Unlike a finger on a screen, a tap here finds its target by shown text. The last
            // item whose text matches exactly wins; if none does, the first item that contains the
            // name, ignoring case, is used. Items with no tap action are never chosen.
            var target = _shown.LastOrDefault(s => s.Tap != null && s.Text == name);
            if (target.Tap == null)
            {
                target = _shown.FirstOrDefault(s => s.Tap != null && s.Text != null
                    && s.Text.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            if (target.Tap == null)
            {
                throw new InvalidOperationException("nothing to tap shows " + name);
            }
            target.Tap();
        }

        private void Type(string value)
        {
            var titleView = NavigationPage.GetTitleView(Application.CurrentPageOf(Application.Current));
            var entry = new Element[] { titleView, Application.Current.MainPage }.Where(e => e != null).SelectMany(Visible<InputView>).FirstOrDefault()
                ?? throw new InvalidOperationException("no entry on the screen");
            entry.Focus();
            // The whole value is set at once, so TextChanged fires once rather than once per key
            // as it would with typing on a keyboard.
            entry.GetType().GetProperty("Text").SetValue(entry, value);
        }

        private void Menu()
        {
            var page = Application.Current.MainPage;
            var renderer = Platform.CreateRendererWithContext(page, _activity) as global::Android.Support.V4.Widget.DrawerLayout
                ?? throw new InvalidOperationException("no drawer on this screen");
            // The drawer opens directly through its renderer, without the swipe or hamburger tap a
            // person would use, and this throws when the page's renderer is not a DrawerLayout.
            renderer.OpenDrawer(8388611); // GravityCompat.Start
        }

        private void Back()
        {
            if (_infoWindow is var (map, _, _) && Visible<Map>(Application.Current.MainPage).Contains(map))
            {
                _infoWindow = null;
                return;
            }
            Application.Current.MainPage.SendBackButtonPressed();
        }

        private void MapTap(string position)
        {
            var map = Visible<Map>(Application.Current.MainPage).FirstOrDefault()
                ?? throw new InvalidOperationException("no map on the screen");
            _infoWindow = null;
            map.SendMapClicked(new Position(Number(position, 0), Number(position, 1)));
        }

        private void PinTap(string label)
        {
            var map = Visible<Map>(Application.Current.MainPage).FirstOrDefault()
                ?? throw new InvalidOperationException("no map on the screen");
            var pin = map.Pins.FirstOrDefault(p => p.Label == label)
                ?? throw new InvalidOperationException("no pin " + label);
            var renderer = (global::Xamarin.Forms.GoogleMaps.Android.MapRenderer)Platform.CreateRendererWithContext(map, _activity);
            // The info window is shown straight from the marker, without the map's own pin-click
            // handling a real tap would go through.
            _infoWindow = (map, pin, renderer.MarkerFor(pin).ShowInfoWindow());
        }

        private static IEnumerable<T> Visible<T>(Element element) where T : Element
        {
            if (element is VisualElement visual && !visual.IsVisible) yield break;
            if (element is T match) yield return match;
            foreach (var child in element.LogicalChildren.ToList())
            {
                foreach (var found in Visible<T>(child)) yield return found;
            }
        }
    }
}
