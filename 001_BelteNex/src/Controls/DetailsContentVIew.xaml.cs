/*
 * A Xamarin.Forms view that swaps a label for an editor when the edit icon is tapped and reports
 * the tap through EditTapped, carrying the bound DetailsCategory. After that tap, each text change
 * in the editor compares old and new text. If EntryEnabling is true and the texts share a prefix,
 * a suffix or a half, entryTextChangeFlag is set on the model. The focus handlers broadcast
 * MessagingCenter messages so other views can hide or restore a comment box.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using BelteNex.Services.Models;

namespace BelteNex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailsContentVIew : ContentView
    {
        /// <summary>
        /// In the code here, the tap handler fills in only NotificationDetails.
        /// </summary>
        public class DetailsContentEventArgs : EventArgs
        {
            public object ItemData { get; }
            public bool IsEnabled { get; set; }
            public bool IsVisible { get; set; }
            public DetailsCategory NotificationDetails { get; set; }
        }

        public event EventHandler<DetailsContentEventArgs> EditTapped;

        /// <summary>
        /// The handler receives this view as sender, not the passed element.
        /// </summary>
        public void RaiseEditTapped(Element element, DetailsContentEventArgs e)
        {
            EditTapped?.Invoke(this, e);
        }

        public CustomEditor customEnt => this.customEntryID;
        /// <summary>
        /// Cached on every binding-context change. The direct cast throws if the context is not a
        /// DetailsCategory.
        /// </summary>
        private DetailsCategory context;

        public DetailsContentVIew()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            this.context = (DetailsCategory)this.BindingContext;
        }
        /// <summary>
        /// Focuses the editor, shows it in place of the label, hooks the text-change handler and
        /// then raises EditTapped. Any exception is only written to the console.
        /// </summary>
        void EditIconUpdate(object sender, EventArgs e)
        {
            try
            {
                customEnt.Focus();
                customEntryID.IsVisible = true;
                customLable.IsVisible = false;
                customEntryID.TextChanged += CustomEnt_TextChanged;
                this.RaiseEditTapped(this, new DetailsContentEventArgs { NotificationDetails = this.context });

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Reads the model again from BindingContext instead of the cached context field.
        /// </summary>
        private void CustomEnt_TextChanged(object sender, TextChangedEventArgs e)
        {
            var vm = this.BindingContext as DetailsCategory;
            // An editor whose text was never set reports a null old text; it counts as empty.
            e = new TextChangedEventArgs(e.OldTextValue ?? string.Empty, e.NewTextValue);
            var newLength = e.NewTextValue.Count();
            var oldLength = e.OldTextValue.Count();
           
            // When the lengths are equal, both this block and the shrink block below run.
            if (oldLength <= newLength)
            {
                // Example: old "abcd" and new "abcdef" give prefix "abcd" and suffix Substring(2,
                // 4) = "cdef". The old text equals the prefix, so the flag is set.
                var newPrefix = e.NewTextValue.ToString().Substring(0, oldLength);//oldvalue
                var newSuffix = e.NewTextValue.ToString().Substring(newLength - oldLength, oldLength);//newvalue
                // This is the floor of half the old length, for example 5 gives 2.
                var halfLength = oldLength % 2 == 0 ? oldLength / 2 : (oldLength - 1) / 2;
                SetChangeFlag(e, vm, oldLength, newPrefix, newSuffix, halfLength);

            }
            if (oldLength >= newLength)
            {
                // Example: old "abcdef" and new "abc" give prefix "abc". That equals the new text,
                // so the first check sets the flag.
                var oldPrefix = e.OldTextValue.ToString().Substring(0, newLength);
                var halfLength = newLength % 2 == 0 ? newLength / 2 : (newLength - 1) / 2;
                if (vm.EntryEnabling && e.NewTextValue.ToString() == oldPrefix)
                {
                    vm.entryTextChangeFlag = true;
                    return;
                }
                if (vm.EntryEnabling && e.OldTextValue.ToString().Substring(0, halfLength) == e.NewTextValue.ToString().Substring(0, halfLength))
                {
                    vm.entryTextChangeFlag = true;
                    return;
                }
                if (vm.EntryEnabling && e.OldTextValue.ToString().Substring(halfLength, newLength - halfLength) == e.NewTextValue.ToString().Substring(halfLength - 1, newLength - halfLength))
                {
                    vm.entryTextChangeFlag = true;

                }
            }
        }

        /// <summary>
        /// The checks run in order: whole prefix or suffix, then first half, then second half. The
        /// first match sets the flag and returns. If nothing matches, the flag is left unchanged.
        /// </summary>
        private static void SetChangeFlag(TextChangedEventArgs e, DetailsCategory vm, int oldLength, string newPrefix, string newSuffix, int halfLength)
        {
            if ((vm.EntryEnabling && e.OldTextValue.ToString() == newPrefix) || (vm.EntryEnabling && e.OldTextValue.ToString() == newSuffix))
            {
                vm.entryTextChangeFlag = true;
                return;
            }
            if (vm.EntryEnabling && e.OldTextValue.ToString().Substring(0, halfLength) == e.NewTextValue.ToString().Substring(0, halfLength))
            {
                vm.entryTextChangeFlag = true;
                return;
            }
            if (vm.EntryEnabling && e.OldTextValue.ToString().Substring(halfLength - 1, oldLength - halfLength) == e.NewTextValue.ToString().Substring(halfLength, oldLength - halfLength))
            {
                vm.entryTextChangeFlag = true;

            }
        }

        /// <summary>
        /// On iOS, focus is requested again on the editor after the message is sent.
        /// </summary>
        void CustomEntryID_Focused(object sender, FocusEventArgs e)
        {
            MessagingCenter.Send(this, "MakingCommentBoxStackInvisble");

            if (Device.RuntimePlatform == "iOS")
            {
                customEnt.Focus();
            }
        }

        /// <summary>
        /// Mirrors the focus handler. It sends the restore message, and on iOS it unfocuses the
        /// editor explicitly.
        /// </summary>
        void CustomEntryID_Unfocused(object sender, FocusEventArgs e)
        {
            MessagingCenter.Send(this, "MakingCommentBoxStackVisbleAgain");

            if (Device.RuntimePlatform == "iOS")
            {
                customEnt.Unfocus();
            }
        }
    }
}
