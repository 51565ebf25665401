// Phone stand-in (stubs/Device): the phone a user holds. It boots the headless Forms platform,
// starts the app as the platform's host would, takes the user's commands (the table in
// DESIGN.md, "The phone stand-in") and prints the screen after each. Tests drive the same class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BelteNex.PhoneStandIn
{
    public partial class Phone
    {
        static readonly object s_bootLock = new object();
        static Phone s_current;

        readonly object _gate = new object();
        readonly List<string> _events = new List<string>();
        readonly List<string> _toasts = new List<string>();
        readonly List<Dialog> _dialogs = new List<Dialog>();
        readonly List<Exception> _errors = new List<Exception>();
        List<ScreenItem> _lastItems = new List<ScreenItem>();
        readonly HashSet<Page> _shown = new HashSet<Page>();

        /// <summary>The folder of the phone's own files: env BELTENEX_DATA, else beltenex-device-data in the temp folder.</summary>
        public static string DataFolder { get; private set; }

        /// <summary>The phone this process runs (there is one, as Forms keeps its state in statics).</summary>
        public static Phone Current => s_current;

        public MainLoop Loop { get; }

        public Application App { get; private set; }

        /// <summary>True once the app has ended (quit, or back left the app).</summary>
        public bool Ended { get; private set; }

        /// <summary>Every toast shown since the phone booted.</summary>
        public IReadOnlyList<string> Toasts { get { lock (_gate) return _toasts.ToList(); } }

        /// <summary>Alerts, action sheets and prompts waiting for an answer, the newest last.</summary>
        public IReadOnlyList<Dialog> Dialogs { get { lock (_gate) return _dialogs.ToList(); } }

        /// <summary>Exceptions the app let escape on the main thread (a phone would crash on them).</summary>
        public IReadOnlyList<Exception> Errors { get { lock (_gate) return _errors.ToList(); } }

        /// <summary>The longest a command waits for the app to settle, in ms (env BELTENEX_SETTLE_MS).</summary>
        public int SettleLimit { get; set; } = 30000;

        Phone()
        {
            Loop = new MainLoop();
            Loop.Fault += ex =>
            {
                lock (_gate)
                    _errors.Add(ex);
                Say("APP ERROR: " + ex.GetType().Name + ": " + ex.Message);
                Console.Error.WriteLine(ex);
            };
            Loop.AfterWork = TrackPages;
            var settle = Environment.GetEnvironmentVariable("BELTENEX_SETTLE_MS");
            if (int.TryParse(settle, out var ms))
                SettleLimit = ms;
        }

        /// <summary>Boots the platform once per process, then creates the app and runs its OnStart.</summary>
        public static Phone Start(Func<Application> createApp)
        {
            Phone phone;
            lock (s_bootLock)
            {
                if (s_current == null)
                {
                    DataFolder = Path.GetFullPath(Environment.GetEnvironmentVariable("BELTENEX_DATA") ?? Path.Combine(Path.GetTempPath(), "beltenex-device-data"));
                    Directory.CreateDirectory(DataFolder);
                    s_current = new Phone();
                    s_current.Loop.Invoke(s_current.Boot);
                }
                phone = s_current;
            }
            phone.Launch(createApp);
            return phone;
        }

        void Boot()
        {
            Xamarin.Forms.Device.PlatformServices = new HeadlessPlatformServices(Loop, uri => Say("OPEN URI: " + uri), () => Quit());
            Xamarin.Forms.Device.Info = new HeadlessDeviceInfo();
            Xamarin.Forms.Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new LoopTicker(Loop));
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            DependencyService.Register<IDeserializer, FileDeserializer>();
            HttpWatch.Start();

            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, args) => Open(new Dialog(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (page, args) => Open(new Dialog(args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, "Xamarin.SendPrompt", (page, args) => Open(new Dialog(args)));
            RegisterAppServices();
        }

        partial void RegisterAppServices();

        /// <summary>What the app kept on screen from an earlier start in this process goes (a new start is a new app).</summary>
        partial void ResetApp();

        void Launch(Func<Application> createApp)
        {
            Loop.Invoke(() =>
            {
                Loop.StopAppTimers();
                lock (_gate)
                {
                    _dialogs.Clear();
                    _events.Clear();
                    _toasts.Clear();
                }
                _shown.Clear();
                _rowViews.Clear();
                _listCells.Clear();
                ResetApp();
                Ended = false;
                App = createApp();
                Application.SetCurrentApplication(App);
                App.SendStart();
                TrackPages();
            });
            Settle();
        }

        // ---- what the app tells the user ----

        /// <summary>A line shown once with the next screen print (toasts, opened links, errors).</summary>
        public void Say(string line)
        {
            lock (_gate)
                _events.Add(line);
        }

        public void ShowToast(string text)
        {
            lock (_gate)
            {
                _toasts.Add(text);
                _events.Add("TOAST: " + text);
            }
        }

        void Open(Dialog dialog)
        {
            lock (_gate)
                _dialogs.Add(dialog);
        }

        // ---- commands ----

        /// <summary>Runs one command line as typed by the user and returns what the phone prints.</summary>
        public string Run(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0)
                return "";
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "show": return Show();
                    case "tap": return Tap(rest);
                    case "type": return TypeLine(rest);
                    case "pick": return PickLine(rest);
                    case "back": return Back();
                    case "answer": return Answer(rest);
                    case "wait": return Wait(int.Parse(rest, CultureInfo.InvariantCulture));
                    case "offline": return Offline();
                    case "online": return Online();
                    case "gps": { var p = TwoNumbers(rest); return Gps(p[0], p[1]); }
                    case "longpress": { var p = TwoNumbers(rest); return LongPress(p[0], p[1]); }
                    case "photo": return Photo(rest);
                    case "scroll": return Scroll(rest);
                    case "quit": return Quit();
                    default: return "Unknown command: " + verb + ". Commands: show, tap <t>, type <t> <text>, pick <t> <item>, back, answer <button>, wait <ms>, offline, online, gps <lat> <lon>, longpress <lat> <lon>, photo <file>, scroll <list>, quit";
                }
            }
            catch (PhoneException ex)
            {
                return ex.Message + "\n" + Screen();
            }
            catch (FormatException ex)
            {
                return ex.Message + "\n" + Screen();
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                // What the app threw while handling the user's action (a phone would show a crash).
                Console.Error.WriteLine(ex);
                Settle();
                return "APP ERROR: " + ex.GetType().Name + ": " + ex.Message + "\n" + Screen();
            }
        }

        static double[] TwoNumbers(string text)
        {
            var parts = text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                throw new PhoneException("Give two numbers: latitude and longitude.");
            return parts.Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
        }

        public string Show()
        {
            Settle();
            return Screen();
        }

        /// <summary>Taps what the screen shows as number, x:Name or exact text.</summary>
        public string Tap(string target)
        {
            var item = Find(target, i => i.OnTap != null);
            Do(() => item.OnTap());
            return Screen();
        }

        string TypeLine(string rest)
        {
            var (item, text) = FindWithArgument(rest, i => i.OnType != null);
            Do(() => item.OnType(text));
            return Screen();
        }

        /// <summary>Replaces the text of an Entry, Editor or SearchBar, then completes it.</summary>
        public string Type(string target, string text)
        {
            var item = Find(target, i => i.OnType != null);
            Do(() => item.OnType(text));
            return Screen();
        }

        string PickLine(string rest)
        {
            var (item, choice) = FindWithArgument(rest, i => i.OnPick != null);
            Do(() => item.OnPick(choice));
            return Screen();
        }

        /// <summary>Chooses an item of a Picker by its text or index.</summary>
        public string Pick(string target, string choice)
        {
            var item = Find(target, i => i.OnPick != null);
            Do(() => item.OnPick(choice));
            return Screen();
        }

        /// <summary>The hardware back button.</summary>
        public string Back()
        {
            Do(() =>
            {
                var popups = Popups();
                if (popups.Count > 0)
                {
                    BackOnPopup(popups[popups.Count - 1]);
                    return;
                }
                var root = App.MainPage?.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
                if (root == null || !root.SendBackButtonPressed())
                    LeaveApp("back left the app");
            });
            return Screen();
        }

        /// <summary>Answers the newest open alert, action sheet or prompt with a button (or a prompt's text).</summary>
        public string Answer(string button)
        {
            Dialog dialog;
            lock (_gate)
                dialog = _dialogs.LastOrDefault();
            if (dialog == null)
                throw new PhoneException("No alert is open.");
            Do(() =>
            {
                dialog.Answer(button);
                lock (_gate)
                    _dialogs.Remove(dialog);
            });
            return Screen();
        }

        /// <summary>
        /// Scrolls a list (named by its x:Name) to its end: the renderer reports its last screenful
        /// of rows as appearing (ListView.ItemAppearing), or a CollectionView's scroll to its last
        /// item (ItemsView.Scrolled).
        /// </summary>
        public string Scroll(string name)
        {
            Do(() =>
            {
                var popups = Popups();
                var page = popups.Count > 0 ? popups[popups.Count - 1] : Leaf(ShownRoot());
                var view = page?.FindByName<VisualElement>(name);
                if (view is ItemsView items)
                {
                    var count = items.ItemsSource?.Cast<object>().Count() ?? 0;
                    items.SendScrolled(new ItemsViewScrolledEventArgs { VerticalDelta = 1, FirstVisibleItemIndex = Math.Max(0, count - MaxRows), LastVisibleItemIndex = count - 1 });
                    return;
                }
                var list = view as ListView ?? throw new PhoneException("No list \"" + name + "\" is on the screen.");
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = Math.Max(0, cells.Count - MaxRows); i < cells.Count; i++)
                    list.SendCellAppearing(cells[i]);
            });
            return Screen();
        }

        /// <summary>Lets the app run for ms milliseconds.</summary>
        public string Wait(int ms)
        {
            Thread.Sleep(ms);
            Settle();
            return Screen();
        }

        public string Quit()
        {
            if (!Ended)
                LeaveApp("quit");
            return "Bye.";
        }

        void LeaveApp(string why)
        {
            Ended = true;
            Say("(" + why + ")");
            try { App?.SendSleep(); } catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        /// <summary>Runs a user's action on the main thread, then waits for the app to settle.</summary>
        public void Do(Action action)
        {
            if (Ended)
                throw new PhoneException("The app has ended.");
            BeforeAction();
            try
            {
                Loop.Invoke(action);
            }
            finally
            {
                Settle();
                AfterAction();
            }
        }

        /// <summary>Lets the app's own parts note the phone's state before and after a user's action.</summary>
        partial void BeforeAction();

        partial void AfterAction();

        /// <summary>
        /// Waits until the app is done with what the last action started: no work queued for a
        /// moment, no web request in flight, no async handler still running (unless a dialog waits
        /// for the user).
        /// </summary>
        public void Settle()
        {
            var start = DateTime.UtcNow;
            int calm = 0;
            while ((DateTime.UtcNow - start).TotalMilliseconds < SettleLimit)
            {
                Thread.Sleep(25);
                bool dialogOpen;
                lock (_gate)
                    dialogOpen = _dialogs.Count > 0;
                bool busy = Loop.HasQueuedWork || Loop.QuietFor < 250 || HttpWatch.InFlight > 0 || HttpWatch.QuietFor < 400
                    || (!dialogOpen && Loop.PendingAsyncVoids > 0);
                calm = busy ? 0 : calm + 1;
                if (calm >= 4 || Ended)
                    return;
            }
        }

        // ---- pages on the screen ----

        /// <summary>The pages of the window, bottom up: main page's shown page, then the top modal.</summary>
        Page ShownRoot() => App?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? App?.MainPage;

        static Page Leaf(Page page)
        {
            while (true)
            {
                switch (page)
                {
                    case FlyoutPage flyout:
                        page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                        break;
                    case IPageContainer<Page> container when container.CurrentPage != null:
                        page = container.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        static IEnumerable<Page> Chain(Page page)
        {
            while (page != null)
            {
                yield return page;
                var next = page is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : (page as IPageContainer<Page>)?.CurrentPage;
                if (next == page)
                    yield break;
                page = next;
            }
        }

        List<Page> Popups()
        {
            var popups = new List<Page>();
            ReadPopups(popups);
            return popups;
        }

        /// <summary>Fills popups with the popup stack, bottom up.</summary>
        partial void ReadPopups(List<Page> popups);

        /// <summary>Back while a popup shows: the popup may handle it, else it closes.</summary>
        partial void BackOnPopup(Page popup);

        /// <summary>
        /// What the renderers do as pages come and go: a page shown gets its platform and
        /// Appearing, a page gone gets Disappearing.
        /// </summary>
        void TrackPages()
        {
            if (App == null)
                return;
            var now = new HashSet<Page>();
            foreach (var p in Chain(ShownRoot()))
                now.Add(p);
            foreach (var p in Popups())
                foreach (var q in Chain(p))
                    now.Add(q);
            if (now.SetEquals(_shown))
            {
                foreach (var page in now)
                    EnablePlatform(page);
                return;
            }
            foreach (var gone in _shown.Where(p => !now.Contains(p)).ToList())
            {
                _shown.Remove(gone);
                try { gone.SendDisappearing(); } catch (Exception ex) { Say("APP ERROR: " + ex.Message); Console.Error.WriteLine(ex); }
            }
            foreach (var page in now.Where(p => !_shown.Contains(p)).ToList())
            {
                _shown.Add(page);
                try
                {
                    EnablePlatform(page);
                    page.Layout(new Rectangle(0, 0, 411.43, 731.43));
                }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
            }
            foreach (var page in now)
            {
                try { page.SendAppearing(); } catch (Exception ex) { Say("APP ERROR: " + ex.Message); Console.Error.WriteLine(ex); }
            }
        }

        /// <summary>Lets the app's own parts act as the renderer of an element when it is made.</summary>
        static partial void Rendered(Element element);

        static readonly PropertyInfo s_isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>As a renderer does for each element it draws.</summary>
        internal static void EnablePlatform(Element element, bool deep = true)
        {
            if (element is VisualElement visual && !(bool)s_isPlatformEnabled.GetValue(visual))
            {
                s_isPlatformEnabled.SetValue(visual, true);
                if (visual is Picker picker)
                    picker.FocusChangeRequested += (s, a) => { SetFocus(picker, a.Focus); a.Result = true; };
                Rendered(visual);
            }
            if (deep)
                foreach (var child in ((IElementController)element).LogicalChildren)
                    EnablePlatform(child);
        }
    }

    public class PhoneException : Exception
    {
        public PhoneException(string message) : base(message) { }
    }

    /// <summary>An alert, action sheet or prompt the app opened.</summary>
    public sealed class Dialog
    {
        readonly AlertArguments _alert;
        readonly ActionSheetArguments _sheet;
        readonly PromptArguments _prompt;

        public Dialog(AlertArguments alert) { _alert = alert; }
        public Dialog(ActionSheetArguments sheet) { _sheet = sheet; }
        public Dialog(PromptArguments prompt) { _prompt = prompt; }

        public string Title => _alert?.Title ?? _sheet?.Title ?? _prompt?.Title;
        public string Message => _alert?.Message ?? _prompt?.Message;

        public IReadOnlyList<string> Buttons
        {
            get
            {
                var list = new List<string>();
                if (_alert != null) { list.Add(_alert.Accept); list.Add(_alert.Cancel); }
                if (_sheet != null) { list.Add(_sheet.Destruction); list.AddRange(_sheet.Buttons ?? Enumerable.Empty<string>()); list.Add(_sheet.Cancel); }
                if (_prompt != null) { list.Add(_prompt.Accept); list.Add(_prompt.Cancel); }
                return list.Where(b => b != null).ToList();
            }
        }

        public override string ToString()
        {
            var kind = _alert != null ? "ALERT" : _sheet != null ? "ACTION SHEET" : "PROMPT";
            var sb = new StringBuilder(kind + ": ");
            if (!string.IsNullOrEmpty(Title)) sb.Append(Title);
            if (!string.IsNullOrEmpty(Message)) sb.Append(string.IsNullOrEmpty(Title) ? "" : " / ").Append(Message);
            if (_prompt != null && !string.IsNullOrEmpty(_prompt.Placeholder)) sb.Append(" (placeholder: " + _prompt.Placeholder + ")");
            sb.Append("  ").Append(string.Join(" ", Buttons.Select(b => "[" + b + "]")));
            sb.Append(_prompt != null ? "  (answer <text> or answer " + (_prompt.Cancel ?? "Cancel") + ")" : "  (answer <button>)");
            return sb.ToString();
        }

        internal void Answer(string button)
        {
            string match = Buttons.FirstOrDefault(b => b == button) ?? Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
            if (_alert != null)
            {
                if (match == null)
                    throw new PhoneException("The alert has no button \"" + button + "\".");
                _alert.SetResult(match == _alert.Accept && _alert.Accept != null);
            }
            else if (_sheet != null)
            {
                if (match == null)
                    throw new PhoneException("The action sheet has no button \"" + button + "\".");
                _sheet.SetResult(match);
            }
            else if (match != null && match == _prompt.Cancel)
                _prompt.SetResult(null);
            else if (match != null && match == _prompt.Accept)
                _prompt.SetResult(_prompt.InitialValue ?? "");
            else
                _prompt.SetResult(button);
        }
    }
}
