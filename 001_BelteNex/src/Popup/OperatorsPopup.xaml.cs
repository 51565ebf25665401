/*
 * Shows a popup listing one criteria row's operator options and writes the chosen option back to
 * that row when the button is pressed, then closes itself. The list selection, stored in
 * selectedOpt, decides what is written. Cell taps only handle highlighting, tracked through
 * lastCell.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using BelteNex.ModelClasses;
using BelteNex.Services.ModelClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OperatorsPopup : PopupPage
	{
        private Oplist selectedOpt = null;
        private ViewCell lastCell;
        SelectableItemWrapper<CriteriaTree> selectedRow;
        
        public OperatorsPopup (SelectableItemWrapper<BelteNex.Services.ModelClasses.CriteriaTree> selectedRow)
		{
			InitializeComponent ();
            this.selectedRow = selectedRow;
            // The list is bound to the row's own oplist, so any selected item is one of that row's
            // options.
            operatorsList.ItemsSource = this.selectedRow.Data.oplist;

            operatorsList.ItemSelected += OperatorsList_ItemSelected;
            
		}

        private void OperatorsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
           selectedOpt = (Oplist)e.SelectedItem;
        }


        private async void OnButtonClicked(object sender, EventArgs args)
        {
            // With no selection, the row keeps its current operator and the popup still closes.
            if (selectedOpt != null)
            {
                selectedRow.Data.Operators = selectedOpt;
            }
            await ClosePopup();

        }

        public async Task ClosePopup()
        {
            await Navigation.RemovePopupPageAsync(this);
        }

        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            // Clears the previous highlight so at most one cell stays highlighted.
            if (lastCell != null)
            {
                lastCell.View.BackgroundColor = Color.Transparent;
            }
            var viewCell = (ViewCell)sender;
            // A cell without a view is neither highlighted nor remembered.
            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = Color.FromHex("#a6fd87");
                lastCell = viewCell;
            }
        }
	}
}
