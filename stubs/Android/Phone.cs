// The stand-in phone: starts an app's launcher activity as Android does, takes the user's commands and shows
// the screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace StandIn
{
    public class Phone
    {
        public const string Commands = "show | type N TEXT | tap TEXT | link URL | sleep | resume | quit";

        readonly FormsAppCompatActivity activity;

        /// <summary>Creates the app's MainLauncher activity and calls its OnCreate.</summary>
        public Phone(Assembly app)
        {
            var launcher = app.GetTypes().Single(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            activity = (FormsAppCompatActivity)Activator.CreateInstance(launcher);
            // A new process starts with an empty web cache.
            Android.Webkit.WebView.Accepted.Clear();
            Looper.Main.Post(activity.Create);
            Looper.Main.Pump();
        }

        /// <summary>Reads one command a line until "quit" or the end of the input, and prints the screen after each.</summary>
        public void Run(TextReader input, TextWriter output)
        {
            output.Write(Screen());
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                output.Write(Do(line));
            }
        }

        /// <summary>Carries out one command on the main thread, waits for the work that it starts, and returns the screen.</summary>
        public string Do(string command)
        {
            var note = "";
            Looper.Main.Post(() => note = Execute(command.Trim().Split(' ', 2)));
            Looper.Main.Pump();
            return (note == "" ? "" : "! " + note + "\n") + Screen();
        }

        Page CurrentPage => Application.Current.MainPage is NavigationPage navigation ? navigation.CurrentPage : Application.Current.MainPage;

        IEnumerable<Element> Shown(Element element) => element is VisualElement visual && !visual.IsVisible
            ? Enumerable.Empty<Element>()
            : new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Shown));

        string Execute(string[] words)
        {
            var argument = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "show":
                    return "";
                case "type":
                    var parts = argument.Split(' ', 2);
                    var entries = Shown(CurrentPage).OfType<Entry>().ToList();
                    if (!int.TryParse(parts[0], out var number) || number < 1 || number > entries.Count) return "no entry " + parts[0];
                    entries[number - 1].Text = parts.Length > 1 ? parts[1] : "";
                    return "";
                case "tap":
                    return Tap(argument);
                case "link":
                    var webView = Shown(CurrentPage).OfType<WebView>().FirstOrDefault();
                    if (webView == null || !activity.Renderers.ContainsKey(webView)) return "no web view shown";
                    activity.Renderers[webView].Control.FollowLink(argument);
                    return "";
                case "sleep":
                    Application.Current.SendSleep();
                    return "";
                case "resume":
                    Application.Current.SendResume();
                    return "";
                default:
                    return "commands: " + Commands;
            }
        }

        string Tap(string text)
        {
            if (activity.Alerts.Count > 0)
            {
                var alert = activity.Alerts[0];
                if (text != alert.Accept && text != alert.Cancel) return "an alert is open";
                activity.Alerts.RemoveAt(0);
                alert.SetResult(text == alert.Accept);
                return "";
            }
            var button = Shown(CurrentPage).OfType<Button>().FirstOrDefault(shown => shown.Text == text);
            if (button != null)
            {
                if (!button.IsEnabled) return text + " is disabled";
                ((IButtonController)button).SendClicked();
                return "";
            }
            var item = CurrentPage.ToolbarItems.FirstOrDefault(shown => shown.Text == text);
            if (item == null) return "nothing to tap named " + text;
            ((IMenuItemController)item).Activate();
            return "";
        }

        /// <summary>The screen as text: the bar and title, the toolbar, what the page shows, an open alert and the intents started.</summary>
        public string Screen()
        {
            var screen = new StringBuilder("----------------------------------------\n");
            var page = CurrentPage;
            if (Application.Current.MainPage is NavigationPage navigation)
            {
                screen.AppendLine($"[bar {navigation.BarBackgroundColor.ToHex()}, text {navigation.BarTextColor.ToHex()}] {page.Title}");
            }
            foreach (var item in page.ToolbarItems)
            {
                screen.AppendLine("toolbar: " + item.Text);
            }
            var entryNumber = 0;
            foreach (var element in Shown(page))
            {
                switch (element)
                {
                    case Label label:
                        screen.AppendLine("label: " + label.Text);
                        break;
                    case Entry entry:
                        var text = entry.IsPassword ? new string('•', entry.Text?.Length ?? 0) : entry.Text;
                        screen.AppendLine($"entry {++entryNumber}: {text}" + (entry.TextColor == Color.Default ? "" : $" (text {entry.TextColor.ToHex()})"));
                        break;
                    case Button button:
                        screen.AppendLine("button: " + button.Text + (button.IsEnabled ? "" : " (disabled)"));
                        break;
                    case WebView webView when activity.Renderers.ContainsKey(webView):
                        var control = activity.Renderers[webView].Control;
                        screen.AppendLine("web: " + control.Url);
                        if (control.Text != "") screen.AppendLine("  " + control.Text);
                        control.Links.ForEach(link => screen.AppendLine("  link: " + link));
                        break;
                }
            }
            if (page.IsBusy)
            {
                screen.AppendLine("busy");
            }
            foreach (var alert in activity.Alerts.Take(1))
            {
                screen.AppendLine($"alert: {alert.Title}: {alert.Message} [{alert.Cancel}]" + (alert.Accept == null ? "" : $" [{alert.Accept}]"));
            }
            activity.Started.ForEach(intent => screen.AppendLine("intent: " + intent));
            activity.Started.Clear();
            return screen.ToString();
        }
    }
}
