/*
 * Displays one editable criterion row bound to a SelectableItemWrapper<CriteriaTree> and hands
 * user actions to a parent. The operator, more and delete handlers wrap the bound item in
 * CriteriaEventArgs and raise OperatorTapped, MoreTapped or RemoveTapped. The focus handlers
 * record on the bound data whether the "from" input is active. Tapping the list grid removes focus
 * from all three text entries.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelteNex.ModelClasses;
using BelteNex.Services.ModelClasses;

using BelteNex.Helpers;

namespace BelteNex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CriteriaField : ContentView
    {
        /// <summary>
        /// Set on each binding change; stays null until a BindingContext is assigned, and the
        /// handlers read it.
        /// </summary>
        SelectableItemWrapper<CriteriaTree> context;

        public CriteriaField()
        {
            InitializeComponent();

            TapGestureRecognizer tapper = new TapGestureRecognizer();
            // Tapping the grid clears focus from every entry, which typically hides the on-screen
            // keyboard.
            tapper.Tapped += async (s, e) => {

                myEntry.Unfocus();
                entryFrom.Unfocus();
                entryTo.Unfocus();
            };

            gridList.GestureRecognizers.Add(tapper);

            dtFromUnary.IsEnabled = true;
            dtFromBinary.IsEnabled = true;
            dtToBinary.IsEnabled = true;

        }

        public TDBorderedEntry entryFullEntry
        {
            get { return myEntry; }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A BindingContext of any other type throws InvalidCastException here; null is
            // accepted.
            context = (SelectableItemWrapper<CriteriaTree>)this.BindingContext;
        }

        public event EventHandler<CriteriaEventArgs> MoreTapped;
        public event EventHandler<CriteriaEventArgs> RemoveTapped;
        public event EventHandler<CriteriaEventArgs> OperatorTapped;

        public void RaiseMoreTapped(Element element, CriteriaEventArgs e)
        {
            MoreTapped?.Invoke(this, e);
        }

        public void RaiseOperatorTapped(Element element, CriteriaEventArgs e)
        {
            OperatorTapped?.Invoke(this, e);
        }

        public void RaiseRemoveTapped(Element element, CriteriaEventArgs e)
        {
            RemoveTapped?.Invoke(this, e);
        }

        protected async void OperatorPickerBtnTapped(object sender, EventArgs e)
        {
            RaiseOperatorTapped(this, new CriteriaEventArgs { CriteriaTree = context });
        }

        protected async void MoreButtonTapped(object sender, EventArgs e)
        {
            RaiseMoreTapped(this, new CriteriaEventArgs { CriteriaTree = context });
            // Entries lose focus only after MoreTapped subscribers have run.
            entryFrom.Unfocus();
            entryTo.Unfocus();
            myEntry.Unfocus();
        }

        protected void DeleteTapped(object sender, EventArgs e)
        {
            RaiseRemoveTapped(this, new CriteriaEventArgs { CriteriaTree = context });
        }

        void entry_Focused(object sender, FocusEventArgs e)
        {
            Entry entry = (Entry)sender;

            // A ClassId of "from" sets true; any other id, such as "to", sets false. A null
            // ClassId throws.
            context.Data.IsFromActive = entry.ClassId.Equals("from");
        }

        void DatePicker_Focused(object sender, FocusEventArgs e)
        {
            DatePicker datePicker = (DatePicker)sender;
            // Same rule as for entries, applied to the date pickers.
            context.Data.IsFromActive = datePicker.ClassId.Equals("from");
        }
    }
}
