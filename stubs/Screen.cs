// Stand-in for the phone's screen, on the console: it prints what the current page shows (title,
// each named control with its text and whether it is enabled, list rows with their selection, an
// open alert) and takes typed input. "NAME" taps a button, toolbar item or switch; "NAME TEXT"
// types TEXT into an entry and completes it, or taps the list row TEXT; "NAME ROW ACTION" runs a
// row's context action; "back" is the hardware Back key; while an alert is open a line answers it
// with a button's text; an empty line prints the screen again; end of input sends the app to sleep.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public static class Screen
    {
        static PlatformServices Ui => PlatformServices.Current;

        public static void Run(Func<Application> createApp, TextReader input, TextWriter output)
        {
            Start(createApp);
            output.Write(Show());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                Enter(line);
                output.Write(Show());
            }
            WaitIdle();
            Sleep();
        }

        public static void Start(Func<Application> createApp)
        {
            PlatformServices.Init();
            PlatformServices.Alert = null;
            Message = null;
            Ui.Invoke(() =>
            {
                var app = createApp();
                // As a platform does once it shows the page; Page.DisplayAlert waits for it.
                app.MainPage.IsPlatformEnabled = true;
                app.SendStart();
            });
            WaitIdle();
        }

        public static void Sleep()
        {
            Ui.Invoke(() => Application.Current.SendSleep());
            WaitIdle();
        }

        /// <summary>
        /// Runs one line of input once the app is idle or shows the control that the line names
        /// (so that Cancel can be tapped while an operation runs), then waits until the app has
        /// posted nothing for a while, or two seconds at most.
        /// </summary>
        public static void Enter(string line)
        {
            line = line.Trim();
            var words = line.Split(new[] { ' ' }, 2);
            // A control that the app has only locked for a moment gets a few seconds more.
            var end = DateTime.UtcNow.AddSeconds(5);
            var control = (Element)null;
            do
                WaitIdle(() => PlatformServices.Alert != null || (Controls().TryGetValue(words[0], out control) && IsEnabled(control)));
            while (PlatformServices.Alert == null && control != null && !IsEnabled(control) && DateTime.UtcNow < end);
            Ui.Invoke(() => Message = Act(line, words));
            WaitIdle(null, false, 2);
        }

        /// <summary>
        /// What the last line of input was answered with, when it was not taken.
        /// </summary>
        public static string Message { get; private set; }

        public static string Show()
        {
            var text = new StringBuilder();
            Ui.Invoke(() =>
            {
                var page = Application.Current.MainPage;
                var visible = page is FlyoutPage m ? m.Detail : page;
                visible = visible is NavigationPage n ? n.CurrentPage : visible;
                if (Message != null)
                    text.AppendLine(Message);
                text.AppendLine("== " + visible?.Title);
                Walk(page, (element, line) => text.AppendLine(line));
                var alert = PlatformServices.Alert;
                if (alert != null)
                    text.AppendLine($"ALERT {alert.Title}: {alert.Message} [{alert.Accept}] [{alert.Cancel}]");
            });
            return text.ToString();
        }

        /// <summary>
        /// Waits until ready() holds, or the app has posted nothing for a while and (when
        /// untilDone) shows no running activity indicator.
        /// </summary>
        public static void WaitIdle(Func<bool> ready = null, bool untilDone = true, double seconds = 120)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                Thread.Sleep(50);
                var isReady = false;
                Ui.Invoke(() => isReady = ready != null && ready());
                if (isReady)
                    return;
                if (Ui.IsQueueEmpty && DateTime.UtcNow - Ui.LastActivity > TimeSpan.FromMilliseconds(500) && (!untilDone || !IsBusy()))
                    return;
            }
        }

        static bool IsBusy()
        {
            var busy = false;
            Ui.Invoke(() => Walk(Application.Current.MainPage, (element, line) => busy |= element is ActivityIndicator a && a.IsRunning));
            return busy;
        }

        static string Act(string line, string[] words)
        {
            var alert = PlatformServices.Alert;
            if (alert != null)
            {
                if (line != alert.Accept && line != alert.Cancel)
                    return "Answer the alert with one of its buttons.";
                PlatformServices.Alert = null;
                alert.SetResult(line == alert.Accept);
                return null;
            }
            if (line == "")
                return null;
            if (line == "back")
            {
                Application.Current.MainPage.SendBackButtonPressed();
                return null;
            }
            if (!Controls().TryGetValue(words[0], out var control))
                return "No control named " + words[0] + " on the screen.";
            if (!IsEnabled(control))
                return words[0] + " is disabled.";
            var text = words.Length > 1 ? words[1] : "";
            switch (control)
            {
                case Button button:
                    ((IButtonController)button).SendClicked();
                    break;
                case MenuItem item:
                    ((IMenuItemController)item).Activate();
                    break;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case Entry entry:
                    entry.Text = text;
                    entry.SendCompleted();
                    break;
                case ListView list:
                    var rows = Rows(list);
                    var row = FindRow(rows, text);
                    if (row >= 0)
                    {
                        list.NotifyRowTapped(row, rows[row].cell);
                        break;
                    }
                    var action = text.LastIndexOf(' ');
                    row = action < 0 ? -1 : FindRow(rows, text.Substring(0, action));
                    var menuItem = row < 0 ? null : rows[row].cell.ContextActions.FirstOrDefault(i => i.Text == text.Substring(action + 1));
                    if (menuItem == null)
                        return "No row " + text + " in " + words[0] + ".";
                    ((IMenuItemController)menuItem).Activate();
                    break;
                default:
                    return words[0] + " takes no input.";
            }
            return null;
        }

        /// <summary>The row whose text is the given one, else the first that starts with it and a space.</summary>
        static int FindRow(List<(string text, Cell cell)> rows, string text)
        {
            var row = rows.FindIndex(r => r.text == text);
            return row >= 0 ? row : rows.FindIndex(r => r.text.StartsWith(text + " "));
        }

        static bool IsEnabled(Element control)
        {
            if (control is MenuItem item)
                return item.IsEnabled;
            for (var element = control; element != null; element = element.Parent)
                if (element is VisualElement visual && !visual.IsEnabled)
                    return false;
            return true;
        }

        static string Disabled(Element control) => IsEnabled(control) ? "" : " (disabled)";

        static Dictionary<string, Element> Controls()
        {
            var controls = new Dictionary<string, Element>();
            Walk(Application.Current.MainPage, (element, line) =>
            {
                if (element.StyleId != null)
                    controls[element.StyleId] = element;
            });
            return controls;
        }

        static List<(string text, Cell cell)> Rows(ListView list)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var rows = new List<(string, Cell)>();
            for (var i = 0; i < cells.Count; i++)
            {
                var texts = new List<string>();
                Walk(((ViewCell)cells[i]).View, (element, line) => texts.Add(Plain((element as Label)?.Text)));
                rows.Add((string.Join(" ", texts.Where(t => !string.IsNullOrEmpty(t))), cells[i]));
            }
            return rows;
        }

        /// <summary>Visits what the page shows; named elements and labels get a line of the screen.</summary>
        static void Walk(Element element, Action<Element, string> visit)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible))
                return;
            var name = element.StyleId;
            var state = Disabled(element);
            switch (element)
            {
                case Label label:
                    visit(element, $"{name}{(name == null ? "" : ": ")}{Plain(label.Text)}");
                    return;
                case Entry entry when name != null:
                    visit(element, $"{name}: \"{(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}\"{state}");
                    return;
                case Button button when name != null:
                    visit(element, $"{name} [{Plain(button.Text)}]{state}");
                    return;
                case Switch toggle when name != null:
                    visit(element, $"{name} [{(toggle.IsToggled ? "on" : "off")}]{state}");
                    return;
                case ListView list:
                    visit(element, $"{name}:{state}");
                    foreach (var row in Rows(list))
                        visit(element, $"  {(row.cell.BindingContext == list.SelectedItem ? ">" : "-")} {row.text}");
                    return;
                case ActivityIndicator indicator when indicator.IsRunning:
                    visit(element, "(working)");
                    return;
                case NavigationPage navigation:
                    Walk(navigation.CurrentPage, visit);
                    return;
                case Page page:
                    foreach (var item in page.ToolbarItems.Where(i => i.StyleId != null))
                        visit(item, $"{item.StyleId} [{item.Text}]{Disabled(item)}");
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, visit);
        }

        static string Plain(string text) => new string((text ?? "").Where(c => c < '\uE000' || c > '\uF8FF').ToArray()).Trim();
    }
}
