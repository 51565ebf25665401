/*
 * Lets the user pick notification criteria from the view model's EditNotificationCriterias, shown
 * grouped by groupTitle and filtered by a search bar. The constructor and each search rebuild the
 * groups and rebind the list. On Done, the selected items move from the pool into
 * SelectedEditNotificationCriterias, a "Refresh" message is sent and the page pops itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BelteNex.Services.Models.CustomerNotificationCriteria;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationAddFields : ContentPage
    {        
        /// <summary>
        /// Reassigning this property alone does not update the list;
        /// GroupingNotificationsAndBinding must run to point listView.ItemsSource at the new
        /// collection.
        /// </summary>
        public ObservableCollection<NotificationsGroup> NotificationsFields { get; private set; } = new ObservableCollection<NotificationsGroup>();
        private EditNotificationViewModel _editNotificationViewModel;
        public IEnumerable<IGrouping<string, StoreFields>> Notifications;
        public NotificationAddFields(EditNotificationViewModel editNotificationViewModel)
        {
            try
            {
                InitializeComponent();
                NavigationPage.SetHasNavigationBar(this, false);
                BindingContext = editNotificationViewModel;
                _editNotificationViewModel = editNotificationViewModel;
                // GroupBy is deferred, so this query runs only when
                // GroupingNotificationsAndBinding enumerates it.
                Notifications = _editNotificationViewModel.EditNotificationCriterias.GroupBy(x => x.groupTitle);
                GroupingNotificationsAndBinding(Notifications);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Adds one NotificationsGroup per key to NotificationsFields, in the order keys first
        /// appear; for example, titles A, B, A give group A with two items, then group B with one.
        /// </summary>
        private void GroupingNotificationsAndBinding(IEnumerable<IGrouping<string, StoreFields>> notifications)
		{
            foreach (IGrouping<string, StoreFields> group in notifications)
            {
                ObservableCollection<StoreFields> subNotifications = new ObservableCollection<StoreFields>(group);
                NotificationsFields.Add(new NotificationsGroup(group.Key, subNotifications));
            }
            listView.ItemsSource = NotificationsFields;
        }

		private async void LblDone_Clicked(object sender, EventArgs e)
		{
            // Disabled while the handler awaits, so repeated taps cannot run it twice.
            lblDone.IsEnabled = false;
			List<StoreFields> selectedItemsList = listView.SelectedItems.OfType<StoreFields>().ToList();
			ObservableCollection<StoreFields> items = new ObservableCollection<StoreFields>();
			foreach (StoreFields item in selectedItemsList)
			{
				items.Add(item);
				// Removing each chosen item from the pool keeps it out of the list the next time
				// this page opens on the same view model.
				_editNotificationViewModel.EditNotificationCriterias.Remove(item);
			}
			// Replaces any earlier selection instead of appending to it.
			_editNotificationViewModel.SelectedEditNotificationCriterias = items;
			if (_editNotificationViewModel.SelectedEditNotificationCriterias.Count > 0)
			{
				MessagingCenter.Send(this, "Refresh");
				await ClosePopUp();
			}
			else
			{
				// With nothing selected, the page stays open and the button is re-enabled.
				await DisplayAlert(AppResources.alert_msg, AppResources.err_msg_select, "Ok");
                lblDone.IsEnabled = true; return;
			}
            lblDone.IsEnabled = true;
        }
		async Task ClosePopUp()
		{
			await Navigation.PopAsync();
			MessagingCenter.Unsubscribe<NotificationAddFields>(this, "Refresh");
		}
		async void BackButtonTapped(object sender, System.EventArgs e)
		{
			_editNotificationViewModel.IsMoreButtonClicked = false;
            ClosePopUp();
		}

        [Obsolete]
        async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
            // Clearing the search restores the full, unfiltered grouping.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                NotificationsFields = new ObservableCollection<NotificationsGroup>();
                GroupingNotificationsAndBinding(_editNotificationViewModel.EditNotificationCriterias.GroupBy(x => x.groupTitle));
            }
            else if (_editNotificationViewModel.EditNotificationCriterias != null)
            {
                NotificationsFields = new ObservableCollection<NotificationsGroup>();
                // The match is a case-insensitive substring test on critName, so "temp" matches
                // "High Temperature".
                GroupingNotificationsAndBinding(_editNotificationViewModel.EditNotificationCriterias.Where(x => x.critName.ToLower().Contains(e.NewTextValue.ToLower())).GroupBy(x => x.groupTitle));

                var matches = _editNotificationViewModel.EditNotificationCriterias.Where(x => x.critName.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
                // When nothing matches, the search bar loses focus. On iOS a popup is shown for
                // about a second, and the toast is shown on every platform.
                if(matches.Count == 0)
                {
                    mSearchBar.Unfocus();
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.NA), true);
                        await Task.Delay(1000);
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                    }
                    DependencyService.Get<IToastMessage>().ShowShortAlert(AppResources.NA);
                }
            }
        }
	}
}
