// Phone stand-in (stubs/Device): what the phone's screen shows, as text. Each element a user can
// see gets a number; a command names it by that number, its x:Name or its exact text.
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BelteNex.PhoneStandIn
{
    /// <summary>One numbered thing on the screen.</summary>
    public sealed class ScreenItem
    {
        public int Number { get; internal set; }
        public string Name { get; internal set; }
        public string Kind { get; internal set; }
        public string Text { get; internal set; }
        /// <summary>Further texts the item answers to (placeholder, the labels of a list row).</summary>
        public List<string> Texts { get; } = new List<string>();
        public object Element { get; internal set; }
        public string Line { get; internal set; }
        internal int Depth;
        internal Action OnTap;
        internal Action<string> OnType;
        internal Action<string> OnPick;

        public override string ToString() => Line;
    }

    public partial class Phone
    {
        const int MaxRows = 60;

        /// <summary>The screen as text: page, popup on top, numbered elements, dialogs, new toasts.</summary>
        public string Screen()
        {
            return Loop.Invoke(() =>
            {
                var b = BuildScreen();
                _lastItems = b.Items;
                var sb = new StringBuilder(b.Out.ToString());
                lock (_gate)
                {
                    foreach (var d in _dialogs)
                        sb.AppendLine(d.ToString());
                    foreach (var e in _events)
                        sb.AppendLine(e);
                    _events.Clear();
                }
                return sb.ToString();
            });
        }

        /// <summary>The numbered items of the screen now (main thread).</summary>
        public IReadOnlyList<ScreenItem> Items() => Loop.Invoke(() => (IReadOnlyList<ScreenItem>)BuildScreen().Items);

        internal sealed class ScreenBuilder
        {
            public readonly List<ScreenItem> Items = new List<ScreenItem>();
            public readonly StringBuilder Out = new StringBuilder();
            public readonly Dictionary<Element, string> Names = new Dictionary<Element, string>();

            public ScreenItem Add(ScreenItem item, int depth)
            {
                item.Number = Items.Count + 1;
                item.Depth = depth;
                Items.Add(item);
                var line = new StringBuilder();
                line.Append(item.Number.ToString(CultureInfo.InvariantCulture).PadLeft(3)).Append(". ").Append(new string(' ', depth * 2));
                if (item.Name != null)
                    line.Append(item.Name).Append(' ');
                line.Append(item.Kind);
                if (item.Line != null)
                    line.Append(' ').Append(item.Line);
                item.Line = line.ToString();
                Out.AppendLine(item.Line);
                return item;
            }

            public void Note(int depth, string text) => Out.AppendLine("     " + new string(' ', depth * 2) + text);
        }

        ScreenBuilder BuildScreen()
        {
            var b = new ScreenBuilder();
            if (Ended)
            {
                b.Out.AppendLine("(the app has ended)");
                return b;
            }
            var root = ShownRoot();
            if (root == null)
            {
                b.Out.AppendLine("(no page)");
                return b;
            }
            var chain = Chain(root).ToList();
            var leaf = chain.Last();
            var header = new StringBuilder("== " + leaf.GetType().Name);
            if (!string.IsNullOrEmpty(leaf.Title))
                header.Append(" \"" + leaf.Title + "\"");
            var nav = chain.OfType<NavigationPage>().LastOrDefault();
            if (nav != null && nav.Navigation.NavigationStack.Count > 1)
                header.Append("  [stack: " + string.Join(" > ", nav.Navigation.NavigationStack.Select(p => p.GetType().Name)) + "]");
            if (App.MainPage.Navigation.ModalStack.Count > 0)
                header.Append("  [modal over " + Leaf(App.MainPage).GetType().Name + "]");
            header.Append(" ==");
            b.Out.AppendLine(header.ToString());

            var popups = Popups();
            if (popups.Count > 0)
            {
                var popup = popups[popups.Count - 1];
                b.Out.AppendLine("   (covered by a popup" + (popups.Count > 1 ? "; " + (popups.Count - 1) + " more under it" : "") + ")");
                b.Out.AppendLine("== popup " + popup.GetType().Name + " ==");
                CollectNames(popup, b.Names);
                Walk(popup, 0, b, null);
                return b;
            }

            foreach (var p in chain)
            {
                if (p is TabbedPage tabbed)
                {
                    foreach (var child in tabbed.Children)
                    {
                        var tab = child;
                        b.Add(new ScreenItem
                        {
                            Kind = "Tab",
                            Text = tab.Title,
                            Element = tab,
                            Line = Quote(tab.Title) + (tabbed.CurrentPage == tab ? " (open)" : ""),
                            OnTap = () => tabbed.CurrentPage = tab,
                        }, 0);
                    }
                }
                if (p is FlyoutPage flyout)
                {
                    b.Add(new ScreenItem { Kind = "Menu", Text = "menu", Element = flyout, Line = flyout.IsPresented ? "(open)" : "(closed)", OnTap = () => flyout.IsPresented = !flyout.IsPresented }, 0);
                }
            }
            foreach (var tool in leaf.ToolbarItems)
            {
                var t = tool;
                b.Add(new ScreenItem
                {
                    Kind = "ToolbarItem",
                    Text = t.Text,
                    Element = t,
                    Line = Quote(t.Text) + (t.IconImageSource != null ? " icon=" + ImageName(t.IconImageSource) : ""),
                    OnTap = () => ((IMenuItemController)t).Activate(),
                }, 0);
            }
            CollectNames(leaf, b.Names);
            Walk(leaf, 0, b, null);
            return b;
        }

        static readonly FieldInfo s_namesField = typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>x:Names: the XAML-generated fields of the classes in the tree, and the name scopes.</summary>
        static void CollectNames(Element element, Dictionary<Element, string> names) => CollectNames(element, names, new HashSet<Element>());

        static void CollectNames(Element element, Dictionary<Element, string> names, HashSet<Element> fromScope)
        {
            if (NameScope.GetNameScope(element) is NameScope scope && s_namesField?.GetValue(scope) is IDictionary dict)
            {
                foreach (DictionaryEntry entry in dict)
                    if (entry.Value is Element named && !fromScope.Contains(named))
                    {
                        names[named] = (string)entry.Key;
                        fromScope.Add(named);
                    }
            }
            var type = element.GetType();
            if (!type.Assembly.GetName().Name.StartsWith("Xamarin.Forms", StringComparison.Ordinal))
            {
                for (var t = type; t != null && t.Assembly == type.Assembly; t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        // x:Name fields first; then the fields code-behind keeps its own views in.
                        if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(element) is Element el && el != element
                            && (!names.ContainsKey(el) || (f.GetCustomAttribute<GeneratedCodeAttribute>() != null && !fromScope.Contains(el))))
                            names[el] = f.Name;
                    }
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                CollectNames(child, names, fromScope);
        }

        string NameOf(Element e, ScreenBuilder b)
        {
            if (b.Names.TryGetValue(e, out var name))
                return name;
            if (!string.IsNullOrEmpty(e.StyleId) && e.StyleId != e.GetType().FullName)
                return e.StyleId;
            return null;
        }

        static readonly MethodInfo s_sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        static Action GestureTap(View view)
        {
            // Every tap recognizer on the view fires on a single tap here, whatever its
            // NumberOfTapsRequired. On a phone, a recognizer that asks for two taps fires only on
            // a double tap.
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps.Count == 0)
                return null;
            return () =>
            {
                foreach (var tap in taps)
                    s_sendTapped.Invoke(tap, new object[] { view });
            };
        }

        /// <summary>The nearest tap gesture at or above the element (up to a list row's root).</summary>
        static Action TapAbove(Element e, Element stop)
        {
            for (var cur = e; cur != null; cur = cur.Parent)
            {
                if (cur is View v && v.IsEnabled)
                {
                    var tap = GestureTap(v);
                    if (tap != null)
                        return tap;
                }
                if (cur == stop || cur is Page)
                    break;
            }
            return null;
        }

        static readonly FieldInfo s_isFocusedKey = typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

        internal static void SetFocus(VisualElement element, bool focused)
        {
            if (element.IsFocused != focused)
                ((IElementController)element).SetValueFromRenderer((BindablePropertyKey)s_isFocusedKey.GetValue(null), focused);
        }

        internal static string Quote(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

        internal static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case null: return null;
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                case FontImageSource g: return "glyph " + g.Glyph;
                case StreamImageSource _: return "(picture)";
                default: return source.GetType().Name;
            }
        }

        internal static string ColorText(Color c)
        {
            if (c == Color.Default || c.A == 0)
                return null;
            var hex = string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", (int)Math.Round(c.R * 255), (int)Math.Round(c.G * 255), (int)Math.Round(c.B * 255));
            string name = null;
            if (c.R > 0.7 && c.G < 0.35 && c.B < 0.35) name = "red";
            else if (c.G > 0.6 && c.R < 0.35 && c.B < 0.35) name = "green";
            else if (c.R > 0.95 && c.G > 0.95 && c.B > 0.95) name = "white";
            else if (c.R < 0.05 && c.G < 0.05 && c.B < 0.05) name = "black";
            return hex + (name != null ? " (" + name + ")" : "");
        }

        static string Background(VisualElement v)
        {
            var c = ColorText(v.BackgroundColor);
            return c == null ? "" : " bg=" + c;
        }

        static string LabelText(Label l) => l.FormattedText != null ? l.FormattedText.ToString() : l.Text;

        /// <summary>Visible texts under an element, for rows and tappable containers.</summary>
        static List<string> TextsUnder(Element e)
        {
            var list = new List<string>();
            void Visit(Element x)
            {
                if (x is VisualElement v && !v.IsVisible)
                    return;
                switch (x)
                {
                    case Label l when !string.IsNullOrEmpty(LabelText(l)): list.Add(LabelText(l)); break;
                    case Button bt when !string.IsNullOrEmpty(bt.Text): list.Add(bt.Text); break;
                    case Entry en when !string.IsNullOrEmpty(en.Text): list.Add(en.Text); break;
                    case Image im when im.Source != null: list.Add("[img " + ImageName(im.Source) + "]"); break;
                    case CheckBox cb: list.Add(cb.IsChecked ? "[x]" : "[ ]"); break;
                }
                foreach (var c in ((IElementController)x).LogicalChildren)
                    Visit(c);
            }
            Visit(e);
            return list;
        }

        /// <summary>Walks the visible tree, numbering what a user can see or touch.</summary>
        void Walk(Element e, int depth, ScreenBuilder b, RowContext row)
        {
            if (e is VisualElement visual)
            {
                // A hidden Picker still has its renderer: Focus() opens its list (Android's dialog).
                if (visual is Picker)
                    EnablePlatform(visual, false);
                // Only IsVisible decides what is listed. An element scrolled out of a ScrollView
                // or laid out outside the page is still numbered and can be tapped here, unlike on
                // a phone, where the user sees and touches only what is drawn in the window.
                if (!visual.IsVisible && !(visual is Picker && visual.IsFocused))
                    return;
                EnablePlatform(visual, false);
            }
            bool handled = false;
            DescribeExtra(e, depth, b, ref handled);
            if (handled)
                return;
            var item = Describe(e, b, row);
            var childDepth = depth;
            if (item != null)
            {
                b.Add(item, depth);
                childDepth = depth + 1;
            }
            switch (e)
            {
                case ListView lv:
                    ListRows(lv, childDepth, b);
                    return;
                case ItemsView iv:
                    ItemsRows(iv, childDepth, b);
                    return;
                case TableView tv:
                    TableRows(tv, childDepth, b);
                    return;
                case WebView web:
                    b.Note(childDepth, "web: " + WebText(web));
                    return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren)
                Walk(child, childDepth, b, row);
        }

        /// <summary>Lets the app's own parts describe special views (the map).</summary>
        partial void DescribeExtra(Element e, int depth, ScreenBuilder b, ref bool handled);

        internal sealed class RowContext
        {
            public Element Root;
            public Action Tap;
        }

        ScreenItem Describe(Element e, ScreenBuilder b, RowContext row)
        {
            var name = NameOf(e, b);
            var kind = e.GetType().Name;
            var stop = row?.Root;
            Action tapHere = e is View v0 && v0.IsEnabled ? GestureTap(v0) : null;
            Action tapNear = TapAbove(e, stop) ?? row?.Tap;
            var disabled = e is VisualElement ve && !ve.IsEnabled ? " (disabled)" : "";
            switch (e)
            {
                case Label l:
                    {
                        var text = LabelText(l);
                        var bg = Background(l);
                        if (row != null && tapHere == null && name == null)
                            return null;
                        if (string.IsNullOrEmpty(text) && bg.Length == 0 && name == null && tapHere == null)
                            return null;
                        return new ScreenItem { Name = name, Kind = kind, Text = text, Element = e, Line = Quote(text) + bg + (tapHere != null ? " [tap]" : ""), OnTap = tapNear };
                    }
                case Button bt:
                    {
                        var item = new ScreenItem
                        {
                            Name = name,
                            Kind = kind,
                            Text = bt.Text,
                            Element = e,
                            Line = Quote(bt.Text) + (bt.ImageSource != null ? " icon=" + ImageName(bt.ImageSource) : "") + Background(bt) + disabled,
                        };
                        if (bt.IsEnabled)
                            item.OnTap = () => { var c = (IButtonController)bt; c.SendPressed(); c.SendReleased(); c.SendClicked(); };
                        return item;
                    }
                case ImageButton ib:
                    {
                        var item = new ScreenItem { Name = name, Kind = kind, Text = ImageName(ib.Source), Element = e, Line = ImageName(ib.Source) + disabled };
                        if (ib.IsEnabled)
                            item.OnTap = () => { var c = (IButtonController)ib; c.SendPressed(); c.SendReleased(); c.SendClicked(); };
                        return item;
                    }
                case Image im:
                    {
                        if (row != null && tapHere == null && name == null)
                            return null;
                        return new ScreenItem { Name = name, Kind = kind, Text = ImageName(im.Source), Element = e, Line = (ImageName(im.Source) ?? "(empty)") + (tapHere != null ? " [tap]" : ""), OnTap = tapNear };
                    }
                case Entry en:
                    {
                        var shown = en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('•', en.Text.Length) : en.Text;
                        var item = new ScreenItem
                        {
                            Name = name,
                            Kind = kind,
                            Text = en.Text,
                            Element = e,
                            Line = Quote(shown) + (string.IsNullOrEmpty(en.Placeholder) ? "" : " placeholder=" + Quote(en.Placeholder)) + (en.IsReadOnly ? " (read-only)" : "") + disabled,
                        };
                        if (!string.IsNullOrEmpty(en.Placeholder))
                            item.Texts.Add(en.Placeholder);
                        if (en.IsEnabled)
                        {
                            item.OnTap = tapHere ?? (() => SetFocus(en, true));
                            if (!en.IsReadOnly)
                                item.OnType = text =>
                                {
                                    SetFocus(en, true);
                                    ((IElementController)en).SetValueFromRenderer(Entry.TextProperty, text);
                                    en.SendCompleted();
                                    SetFocus(en, false);
                                };
                        }
                        return item;
                    }
                case Editor ed:
                    {
                        var item = new ScreenItem
                        {
                            Name = name,
                            Kind = kind,
                            Text = ed.Text,
                            Element = e,
                            Line = Quote(ed.Text) + (string.IsNullOrEmpty(ed.Placeholder) ? "" : " placeholder=" + Quote(ed.Placeholder)) + (ed.IsReadOnly ? " (read-only)" : "") + disabled,
                        };
                        if (!string.IsNullOrEmpty(ed.Placeholder))
                            item.Texts.Add(ed.Placeholder);
                        if (ed.IsEnabled)
                        {
                            item.OnTap = tapHere ?? (() => SetFocus(ed, true));
                            if (!ed.IsReadOnly)
                                item.OnType = text =>
                                {
                                    SetFocus(ed, true);
                                    ((IElementController)ed).SetValueFromRenderer(Editor.TextProperty, text);
                                    ed.SendCompleted();
                                    SetFocus(ed, false);
                                };
                        }
                        return item;
                    }
                case SearchBar sb:
                    {
                        var item = new ScreenItem
                        {
                            Name = name,
                            Kind = kind,
                            Text = sb.Text,
                            Element = e,
                            Line = Quote(sb.Text) + (string.IsNullOrEmpty(sb.Placeholder) ? "" : " placeholder=" + Quote(sb.Placeholder)) + disabled,
                        };
                        if (!string.IsNullOrEmpty(sb.Placeholder))
                            item.Texts.Add(sb.Placeholder);
                        if (sb.IsEnabled)
                        {
                            item.OnTap = () => SetFocus(sb, true);
                            // Every typed text is also submitted as a search through
                            // OnSearchButtonPressed. On a phone, the user can change the text
                            // without ever pressing the search key.
                            item.OnType = text =>
                            {
                                SetFocus(sb, true);
                                ((IElementController)sb).SetValueFromRenderer(SearchBar.TextProperty, text);
                                ((ISearchBarController)sb).OnSearchButtonPressed();
                                SetFocus(sb, false);
                            };
                        }
                        return item;
                    }
                case Picker pk:
                    {
                        var items = pk.Items.ToList();
                        var chosen = pk.SelectedIndex >= 0 && pk.SelectedIndex < items.Count ? items[pk.SelectedIndex] : null;
                        var list = items.Count > 30 ? string.Join(" | ", items.Take(30)) + " | ... (" + items.Count + ")" : string.Join(" | ", items);
                        var item = new ScreenItem
                        {
                            Name = name,
                            Kind = kind,
                            Text = chosen,
                            Element = e,
                            Line = Quote(chosen) + (string.IsNullOrEmpty(pk.Title) ? "" : " title=" + Quote(pk.Title)) + " items: " + list + disabled,
                        };
                        if (!string.IsNullOrEmpty(pk.Title))
                            item.Texts.Add(pk.Title);
                        if (pk.IsEnabled)
                        {
                            item.OnTap = () => SetFocus(pk, true);
                            item.OnPick = choice =>
                            {
                                var index = items.IndexOf(choice);
                                if (index < 0)
                                    index = items.FindIndex(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase));
                                if (index < 0 && int.TryParse(choice, out var n) && n >= 0 && n < items.Count)
                                    index = n;
                                if (index < 0)
                                    throw new PhoneException("The picker has no item \"" + choice + "\". Items: " + string.Join(" | ", items));
                                SetFocus(pk, true);
                                ((IElementController)pk).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
                                SetFocus(pk, false);
                            };
                        }
                        return item;
                    }
                case DatePicker dp:
                    {
                        var item = new ScreenItem { Name = name, Kind = kind, Text = dp.Date.ToString(dp.Format), Element = e, Line = Quote(dp.Date.ToString(dp.Format)) + disabled };
                        if (dp.IsEnabled)
                            item.OnPick = choice =>
                            {
                                if (!DateTime.TryParse(choice, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                                    throw new PhoneException("Not a date: " + choice + " (use yyyy-MM-dd)");
                                SetFocus(dp, true);
                                ((IElementController)dp).SetValueFromRenderer(DatePicker.DateProperty, date.Date);
                                SetFocus(dp, false);
                            };
                        return item;
                    }
                case TimePicker tp:
                    {
                        var item = new ScreenItem { Name = name, Kind = kind, Text = tp.Time.ToString(), Element = e, Line = Quote(tp.Time.ToString()) + disabled };
                        if (tp.IsEnabled)
                            item.OnPick = choice =>
                            {
                                if (!TimeSpan.TryParse(choice, CultureInfo.InvariantCulture, out var time))
                                    throw new PhoneException("Not a time: " + choice + " (use HH:mm)");
                                ((IElementController)tp).SetValueFromRenderer(TimePicker.TimeProperty, time);
                            };
                        return item;
                    }
                case CheckBox cb:
                    {
                        var item = new ScreenItem { Name = name, Kind = kind, Text = name, Element = e, Line = (cb.IsChecked ? "[x]" : "[ ]") + disabled };
                        if (cb.IsEnabled)
                            item.OnTap = () => ((IElementController)cb).SetValueFromRenderer(CheckBox.IsCheckedProperty, !cb.IsChecked);
                        return item;
                    }
                case Switch sw:
                    {
                        var item = new ScreenItem { Name = name, Kind = kind, Text = name, Element = e, Line = (sw.IsToggled ? "(on)" : "(off)") + disabled };
                        if (sw.IsEnabled)
                            item.OnTap = () => ((IElementController)sw).SetValueFromRenderer(Switch.IsToggledProperty, !sw.IsToggled);
                        return item;
                    }
                case Slider sl:
                    {
                        var item = new ScreenItem { Name = name, Kind = kind, Text = name, Element = e, Line = sl.Value.ToString(CultureInfo.InvariantCulture) + " (" + sl.Minimum + ".." + sl.Maximum + ")" };
                        // The value is set even when the slider is disabled, unlike a phone, where
                        // a disabled slider does not move. The Slider's own coercion still clamps
                        // the value to Minimum..Maximum.
                        item.OnPick = choice => ((IElementController)sl).SetValueFromRenderer(Slider.ValueProperty, double.Parse(choice, CultureInfo.InvariantCulture));
                        return item;
                    }
                case Stepper st:
                    {
                        var item = new ScreenItem { Name = name, Kind = kind, Text = name, Element = e, Line = st.Value.ToString(CultureInfo.InvariantCulture) };
                        // Any number is set directly, even on a disabled stepper. On a phone, the
                        // user can only press plus or minus, and each press moves the value by
                        // Increment.
                        item.OnPick = choice => ((IElementController)st).SetValueFromRenderer(Stepper.ValueProperty, double.Parse(choice, CultureInfo.InvariantCulture));
                        return item;
                    }
                case ActivityIndicator ai:
                    return ai.IsRunning ? new ScreenItem { Name = name, Kind = kind, Element = e, Line = "(busy)" } : null;
                case BoxView bx:
                    {
                        var color = ColorText(bx.Color) ?? ColorText(bx.BackgroundColor);
                        if (color == null && tapHere == null && name == null)
                            return null;
                        return new ScreenItem { Name = name, Kind = kind, Text = name, Element = e, Line = color == null ? "" : "color=" + color, OnTap = tapNear };
                    }
            }
            // Other elements the app made tappable, or that carry a property IsChecked (check boxes of packages).
            var isChecked = e.GetType().GetProperty("IsChecked", BindingFlags.Instance | BindingFlags.Public);
            if (isChecked != null && isChecked.PropertyType == typeof(bool) && isChecked.CanWrite)
            {
                var cv = (bool)isChecked.GetValue(e);
                return new ScreenItem { Name = name, Kind = kind, Text = name, Element = e, Line = (cv ? "[x]" : "[ ]") + disabled, OnTap = () => isChecked.SetValue(e, !(bool)isChecked.GetValue(e)) };
            }
            if (tapHere != null)
            {
                var texts = TextsUnder(e);
                var item = new ScreenItem { Name = name, Kind = kind, Element = e, Text = texts.FirstOrDefault(), Line = "[tap]" + (texts.Count > 0 ? " " + Quote(Trim(string.Join(" | ", texts), 80)) : "") + Background((VisualElement)e), OnTap = tapHere };
                item.Texts.AddRange(texts);
                return item;
            }
            return null;
        }

        static string Trim(string s, int max) => s.Length <= max ? s : s.Substring(0, max) + "...";

        static string WebText(WebView web)
        {
            switch (web.Source)
            {
                case HtmlWebViewSource html:
                    // The page is neither loaded nor rendered. Tags are stripped from the HTML and
                    // the remaining text, including any script or style bodies, is printed as
                    // words. A URL source prints only its address.
                    var text = Regex.Replace(html.Html ?? "", "<[^>]+>", " ");
                    text = System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "\\s+", " ").Trim());
                    return Quote(Trim(text, 600));
                case UrlWebViewSource url:
                    return url.Url;
                default:
                    return "(empty)";
            }
        }

        void AddRow(ScreenBuilder b, int depth, Element cellRoot, List<string> texts, bool selected, Action tap, object data)
        {
            var row = new ScreenItem
            {
                Kind = "row",
                Text = texts.FirstOrDefault(),
                Element = data,
                Line = Quote(Trim(string.Join(" | ", texts), 120)) + (selected ? " (selected)" : ""),
                OnTap = tap,
            };
            row.Texts.AddRange(texts);
            b.Add(row, depth);
            if (cellRoot != null)
            {
                CollectNames(cellRoot, b.Names);
                var ctx = new RowContext { Root = cellRoot, Tap = tap };
                foreach (var child in ((IElementController)cellRoot).LogicalChildren)
                    WalkRowPart(child, depth + 1, b, ctx);
            }
        }

        /// <summary>Inside a row only the parts a user can touch get their own number.</summary>
        void WalkRowPart(Element e, int depth, ScreenBuilder b, RowContext ctx)
        {
            if (e is VisualElement v && !v.IsVisible)
                return;
            if (e is VisualElement visual)
                EnablePlatform(visual, false);
            var item = e is Label || e is Image || e is BoxView ? (NameOf(e, b) != null || (e is View gv && GestureTap(gv) != null) ? Describe(e, b, ctx) : null) : Describe(e, b, ctx);
            var childDepth = depth;
            if (item != null)
            {
                b.Add(item, depth);
                childDepth++;
            }
            if (e is ListView || e is ItemsView)
            {
                Walk(e, childDepth, b, null);
                return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren)
                WalkRowPart(child, childDepth, b, ctx);
        }

        static List<string> CellTexts(Cell cell)
        {
            switch (cell)
            {
                case ImageCell ic: return new[] { "[img " + ImageName(ic.ImageSource) + "]", ic.Text, ic.Detail }.Where(s => !string.IsNullOrEmpty(s)).ToList();
                case TextCell tc: return new[] { tc.Text, tc.Detail }.Where(s => !string.IsNullOrEmpty(s)).ToList();
                case SwitchCell sc: return new List<string> { sc.Text, sc.On ? "(on)" : "(off)" };
                case EntryCell ec: return new List<string> { ec.Label, ec.Text };
                case ViewCell vc when vc.View != null: return vc.View.IsVisible ? TextsUnder(vc.View) : new List<string>();
                default: return new List<string>();
            }
        }

        void ListRows(ListView lv, int depth, ScreenBuilder b)
        {
            var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            if (lv.HeaderElement != null)
                Walk(lv.HeaderElement, depth, b, null);
            int shown = 0, total = 0;
            // Listing a row raises no ItemAppearing here, unlike a phone's renderer, which raises
            // it as each row is drawn. Only Scroll raises it, and only for the last MaxRows rows.
            void Row(Cell cell, int group, int index)
            {
                total++;
                // At most MaxRows (60) rows get numbers, whatever the screen's height, and the
                // rest are only counted for the "more rows" note. A phone's list shows the rows
                // that fit and draws more as the user scrolls.
                if (shown >= MaxRows)
                    return;
                shown++;
                cell = ShownCell(lv, cell);
                cell.Parent = cell.Parent ?? lv;
                var texts = CellTexts(cell);
                Action tap = null;
                if (lv.IsEnabled && cell.IsEnabled)
                {
                    if (cell is SwitchCell sc)
                        tap = () => sc.On = !sc.On;
                    else if (lv.IsGroupingEnabled)
                        tap = () => lv.NotifyRowTapped(group, index, cell);
                    else
                        tap = () => lv.NotifyRowTapped(index, cell);
                }
                // A tap gesture on the cell's own view takes the touch, as on the phone (no selection then).
                var rootTap = (cell as ViewCell)?.View is View rv && rv.IsEnabled && lv.IsEnabled ? GestureTap(rv) : null;
                AddRow(b, depth, (cell as ViewCell)?.View, texts, lv.SelectedItem != null && Equals(lv.SelectedItem, cell.BindingContext), rootTap ?? tap, cell.BindingContext);
            }
            if (lv.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    var headerCell = group.HeaderContent;
                    var headerTexts = headerCell != null ? CellTexts(headerCell) : new List<string>();
                    b.Note(depth, "group: " + Quote(string.Join(" | ", headerTexts)));
                    for (int i = 0; i < group.Count; i++)
                        Row(group[i], g, i);
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                    Row(items[i], 0, i);
            }
            if (total > shown)
                b.Note(depth, "... " + (total - shown) + " more rows");
            if (total == 0)
                b.Note(depth, "(no rows)");
            if (lv.FooterElement != null)
                Walk(lv.FooterElement, depth, b, null);
        }

        readonly Dictionary<ListView, Dictionary<object, Cell>> _listCells = new Dictionary<ListView, Dictionary<object, Cell>>();

        /// <summary>
        /// A recycling ListView makes a new cell each time a row is asked for; a phone keeps the cell
        /// of a row on screen, with what the user did to it (an editor shown), so the first is kept.
        /// </summary>
        Cell ShownCell(ListView lv, Cell fresh)
        {
            var data = fresh.BindingContext;
            if (lv.CachingStrategy == ListViewCachingStrategy.RetainElement || data == null)
                return fresh;
            if (!_listCells.TryGetValue(lv, out var cells))
                _listCells[lv] = cells = new Dictionary<object, Cell>(ReferenceEqualityComparer.Instance);
            if (cells.TryGetValue(data, out var kept))
                return kept;
            return cells[data] = fresh;
        }

        readonly Dictionary<ItemsView, Dictionary<object, View>> _rowViews = new Dictionary<ItemsView, Dictionary<object, View>>();

        /// <summary>
        /// A row's view is made once per item, matched by reference, and kept until the app is
        /// launched again, so whatever a user left in it stays with that item. A phone's
        /// CollectionView instead recycles row views among items as they scroll in and out.
        /// </summary>
        View RowView(ItemsView iv, object data)
        {
            if (!_rowViews.TryGetValue(iv, out var views))
                _rowViews[iv] = views = new Dictionary<object, View>(ReferenceEqualityComparer.Instance);
            if (views.TryGetValue(data, out var view))
                return view;
            var template = iv.ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(data, iv);
            var content = template?.CreateContent();
            view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = data?.ToString() };
            view.BindingContext = data;
            view.Parent = iv;
            views[data] = view;
            return view;
        }

        void ItemsRows(ItemsView iv, int depth, ScreenBuilder b)
        {
            var source = iv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var selectable = iv as SelectableItemsView;
            int shown = 0;
            void Row(object data)
            {
                if (shown >= MaxRows)
                    return;
                shown++;
                var view = RowView(iv, data);
                var texts = view.IsVisible ? TextsUnder(view) : new List<string>();
                var tap = view.IsEnabled ? GestureTap(view) : null;
                if (tap == null && selectable != null && selectable.SelectionMode != SelectionMode.None)
                {
                    tap = () =>
                    {
                        if (selectable.SelectionMode == SelectionMode.Single)
                            selectable.SelectedItem = data;
                        else if (selectable.SelectedItems.Contains(data))
                            selectable.SelectedItems.Remove(data);
                        else
                            selectable.SelectedItems.Add(data);
                    };
                }
                bool selected = selectable != null && (Equals(selectable.SelectedItem, data) || (selectable.SelectedItems?.Contains(data) ?? false));
                AddRow(b, depth, view, texts, selected, tap, data);
            }
            if (iv is GroupableItemsView grouped && grouped.IsGrouped)
            {
                foreach (var group in source)
                {
                    b.Note(depth, "group: " + Quote(group?.ToString()));
                    if (group is IEnumerable members)
                        foreach (var m in members)
                            Row(m);
                }
            }
            else
            {
                foreach (var data in source)
                    Row(data);
            }
            if (source.Count > shown)
                b.Note(depth, "... " + (source.Count - shown) + " more rows");
            if (source.Count == 0)
            {
                if (iv.EmptyView is string empty)
                    b.Note(depth, "(empty: " + Quote(empty) + ")");
                else if (iv.EmptyView is View emptyView)
                    Walk(emptyView, depth, b, null);
                else
                    b.Note(depth, "(no rows)");
            }
        }

        void TableRows(TableView tv, int depth, ScreenBuilder b)
        {
            foreach (var section in tv.Root)
            {
                b.Note(depth, "section: " + Quote(section.Title));
                foreach (var cell in section)
                {
                    var c = cell;
                    Action tap = c is SwitchCell sc ? () => sc.On = !sc.On : (Action)(() => typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(c, null));
                    AddRow(b, depth, (c as ViewCell)?.View, CellTexts(c), false, tap, c);
                }
            }
        }

        // ---- finding what the user names ----

        ScreenItem Find(string target, Func<ScreenItem, bool> can)
        {
            var item = Loop.Invoke(() => Match(target, can, BuildScreen().Items));
            if (item == null)
                throw new PhoneException("Nothing on the screen answers to \"" + target + "\" here.");
            return item;
        }

        (ScreenItem, string) FindWithArgument(string rest, Func<ScreenItem, bool> can)
        {
            var spaces = new List<int>();
            for (int i = 0; i < rest.Length; i++)
                if (rest[i] == ' ')
                    spaces.Add(i);
            spaces.Add(rest.Length);
            return Loop.Invoke(() =>
            {
                var items = BuildScreen().Items;
                foreach (var at in spaces)
                {
                    var target = rest.Substring(0, at);
                    var item = Match(target, can, items);
                    if (item != null)
                        return (item, at < rest.Length ? rest.Substring(at + 1) : "");
                }
                throw new PhoneException("Nothing on the screen to do that with in \"" + rest + "\".");
            });
        }

        ScreenItem Match(string target, Func<ScreenItem, bool> can, List<ScreenItem> items)
        {
            target = target.Trim();
            if (int.TryParse(target, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
            {
                var seen = _lastItems.FirstOrDefault(i => i.Number == number);
                if (seen != null)
                {
                    var now = items.FirstOrDefault(i => i.Element == seen.Element && i.Element != null) ?? seen;
                    if (!can(now))
                        throw new PhoneException(now.Line.Trim() + ": that does not respond to this.");
                    return now;
                }
            }
            // By name, then by the element's own text, then by a text inside it (the innermost
            // container first); exact case before any case.
            var ic = StringComparer.OrdinalIgnoreCase;
            Func<IEnumerable<ScreenItem>, IEnumerable<ScreenItem>>[] tests =
            {
                all => all.Where(i => i.Name == target),
                all => all.Where(i => i.Text == target),
                all => all.Where(i => i.Texts.Contains(target)).Reverse(),
                all => all.Where(i => ic.Equals(i.Name ?? "", target)),
                all => all.Where(i => ic.Equals(i.Text ?? "", target)),
                all => all.Where(i => i.Texts.Contains(target, ic)).Reverse(),
            };
            foreach (var test in tests)
            {
                var found = test(items).ToList();
                if (found.Count == 0)
                    continue;
                var able = found.FirstOrDefault(can);
                if (able != null)
                    return able;
                throw new PhoneException(found[0].Line.Trim() + ": that does not respond to this.");
            }
            return null;
        }
    }
}
