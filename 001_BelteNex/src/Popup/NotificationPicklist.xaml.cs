/*
 * Shows a popup list of picklist values for one criteria ID, loaded through
 * CustomerNotificationViewModel, and lets the user filter the list, load more pages and pick one
 * value. The constructor starts the load. The page then reacts to the view model's property-change
 * notifications by switching the list's ItemsSource between the full list, the server results and
 * locally filtered copies, and by turning the spinners and search bar on or off. Typing is
 * throttled by a shared CancellationTokenSource, so only the last text change within one second is
 * acted on. Done publishes a MessagingCenter message named after the calling page, with the chosen
 * item in SearchPickerList, and then closes the popup.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPicklist : PopupPage
    {
        private CustomerNotificationViewModel viewModel;
        private string _fromPage;
        private string criteriaid;
        /// <summary>
        /// When true, search text of three or more characters is sent to the server in pages of 50
        /// instead of filtering the loaded items locally, and clearing the text reloads the
        /// picklist.
        /// </summary>
        private bool ajaxValue;
        bool isOnline;

        /// <summary>
        /// The cell highlighted by the last tap, kept so its background can be reset when another
        /// cell is tapped.
        /// </summary>
        ViewCell lastCell;

        /// <summary>
        /// Set to the chosen item just before Done sends its message, so subscribers can read it
        /// from the sender.
        /// </summary>
        public SearchFieldPicklist SearchPickerList { get; set; }
        /// <summary>
        /// Replaced on every non-empty keystroke; cancelling the old source stops that keystroke's
        /// pending delayed search.
        /// </summary>
        private CancellationTokenSource throttleCts = new CancellationTokenSource();
        /// <summary>
        /// Subscribes to PropertyChanged before starting the load so the result notifications reach
        /// ViewModel_PropertyChanged; the spinner shown here stays on until one of those
        /// notifications turns it off.
        /// </summary>
        public NotificationPicklist(string criteriaID, string fromPage, bool AjaxValue)
        {
            InitializeComponent();
            _fromPage = fromPage;
            NavigationPage.SetHasNavigationBar(this, false);
            if (Device.RuntimePlatform == Device.Android)
            {
                mSearchBar.HeightRequest = 40;
            }
            criteriaid = criteriaID;
            viewModel = new CustomerNotificationViewModel(null);
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
            ajaxValue = AjaxValue;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            viewModel.GetPickListValueCommand(criteriaID);
            isOnline = App.CheckIfInternet();
        }

        private async void LblDone_Clicked(object sender, EventArgs e)
        {
            SearchFieldPicklist selectedPicklist = (SearchFieldPicklist)listView.SelectedItem;
            if (selectedPicklist != null)
            {
                SearchPickerList = selectedPicklist;
                // Only these two caller names produce a message; any other value closes the popup
                // without notifying anyone.
                if (_fromPage == "EditNotification")
                {
                    MessagingCenter.Send(this, "EditNotification");
                }
                if (_fromPage == "MissingStore")
                {
                    MessagingCenter.Send(this, "MissingStore");
                }
                await ClosePopup();
            }
            else
            {
                await DisplayAlert(AppResources.alert_msg, AppResources.err_msg_select, "Ok");
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                // A throttled search still waiting for the old text is dropped.
                throttleCts.Cancel();
                // In server mode, bind a new empty collection so the list is visibly cleared until
                // the reload below; otherwise the loaded picklist is shown whole again.
                if (ajaxValue)
                {
                    viewModel.SearchPickListVal = new System.Collections.ObjectModel.ObservableCollection<SearchFieldPicklist>();
                }
                listView.ItemsSource = viewModel.SearchPickListVal;
                
                // In server mode the whole picklist is fetched again with the search bar hidden;
                // the bar is shown again when the load reports Status or NoDataAvailable.
                if ((e.NewTextValue?.Length ?? 0) < 2 && ajaxValue)
                {
                    activityIndicator.IsVisible = true;
                    activityIndicator.IsRunning = true;
                    mSearchBar.IsVisible = false;
                    viewModel.SearchPickListVal.Clear();
                    viewModel.SearchPickListAutoCompleteVal.Clear();
                    viewModel.GetPickListValueCommand(criteriaid);
                }
            }
            else
            {
                // Swaps in a fresh source and cancels the previous one, so typing "a", "ab", "abc"
                // within a second runs only the "abc" search.
                Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();

                // The continuation runs on the UI context and only if the 1000 ms delay finished
                // without cancellation, so a superseded keystroke does nothing; each continuation
                // reads the text from its own event.
                Task.Delay(TimeSpan.FromMilliseconds(1000), throttleCts.Token).ContinueWith(_ =>
                {
                    if (ajaxValue)
                    {
                        // Three or more characters trigger a fresh server query starting at a
                        // limit of 50; with "ab" the else branch filters what is already loaded
                        // instead.
                        if (e.NewTextValue.Length > 2)
                        {
                            mSearchBar.IsEnabled = false;
                            mSearchBar.IsVisible = false;
                            // Setting MoreLoader lets listView_ItemAppearing request further pages
                            // of these results.
                            viewModel.MoreLoader = true;
                            activityIndicator.IsVisible = true;
                            activityIndicator.IsRunning = true;
                            viewModel.Searchstr = e.NewTextValue;
                            listView.ItemsSource = viewModel.AutoCompletePickList;
                            viewModel.SearchPickListVal.Clear();
                            viewModel.SearchPickListAutoCompleteVal.Clear();
                            viewModel.Limit = 50;
                            viewModel.MoreItemsCommand(criteriaid);
                        }
                        else
                        {
                            // Filtering is a case-insensitive substring match, over the server
                            // results when any exist, else over the full picklist; ToList makes a
                            // snapshot, so later changes to the collections don't show until
                            // ItemsSource is set again.
                            if (viewModel.SearchPickListAutoCompleteVal.Count != 0)
                            {
                                listView.ItemsSource = viewModel.SearchPickListAutoCompleteVal
                                    .Where(x => x.picklistValue.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
                            }
                            else
                            {
                                listView.ItemsSource = viewModel.SearchPickListVal
                                    .Where(x => x.picklistValue.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
                            }
                        }
                    }
                    else
                    {
                        if (viewModel.SearchPickListAutoCompleteVal.Count != 0)
                        {
                            listView.ItemsSource = viewModel.SearchPickListAutoCompleteVal
                                .Where(x => x.picklistValue.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
                        }
                        else
                        {
                            listView.ItemsSource = viewModel.SearchPickListVal
                                .Where(x => x.picklistValue.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
                        }
                    }
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());

            }
        }

        /// <summary>
        /// Pages the server results: when an item within the last two of the autocomplete list
        /// appears, the list holds at least 50 items and MoreLoader is set, the limit grows by 50
        /// and more are requested. For example with 50 items, index 48 or 49 triggers a request
        /// with Limit 100.
        /// </summary>
        private async void listView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                var appearingItem = e.Item as SearchFieldPicklist;

                // IndexOf gives -1 for items not in the autocomplete list, such as full-list rows,
                // and -1 never passes the test because the count must be at least 50.
                var currentItemIndex = viewModel.SearchPickListAutoCompleteVal.IndexOf(appearingItem);

                if ((viewModel.SearchPickListAutoCompleteVal.Count != 0) &&
                    ((viewModel.SearchPickListAutoCompleteVal.Count - 2) <= currentItemIndex)
                    && viewModel.MoreLoader && ((viewModel.SearchPickListAutoCompleteVal.Count >= 50))
                    )
                {
                    // Cleared first so further appearing rows don't request the same page again
                    // while this one loads.
                    viewModel.MoreLoader = false;
                    viewModel.Limit = viewModel.Limit + 50;
                    activityIndicator_down.IsVisible = true;
                    activityIndicator_down.IsRunning = true;
                    mSearchBar.IsEnabled = false;
                    await NavigationManager.Instance.ShowLoader();
                    viewModel.MoreItemsCommand(criteriaid);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.ERROR);
            }
        }

        public async Task ClosePopup()
        {
            await Navigation.RemovePopupPageAsync(this, true);
        }

        /// <summary>
        /// Dispatches on which flag changed: a true Status shows the full picklist, a true LoadMore
        /// shows the server results, NoDataAvailable of either value re-enables search and shows
        /// one of two alerts, and a false Status shows a retry message. The list is rebound only
        /// when the matching collection is non-empty.
        /// </summary>
        private async void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Status") && viewModel.Status)
            {
                mSearchBar.IsVisible = true;
                mSearchBar.IsEnabled = true;
                if (viewModel.SearchPickListVal.Count != 0)
                {
                    listView.ItemsSource = viewModel.SearchPickListVal;
                    activityIndicator.IsVisible = false;
                    activityIndicator.IsRunning = false;
                    mSearchBar.IsVisible = true;
                    mSearchBar.IsEnabled = true;
                    btnBack.IsEnabled = true;
                    await NavigationManager.Instance.StopLoader();
                }
            }
            else if (e.PropertyName.Equals("LoadMore") && viewModel.LoadMore)
            {
                if (viewModel.SearchPickListAutoCompleteVal.Count != 0)
                {
                    listView.ItemsSource = viewModel.SearchPickListAutoCompleteVal;
                    activityIndicator.IsVisible = false;
                    activityIndicator.IsRunning = false;
                    activityIndicator_down.IsVisible = false;
                    activityIndicator_down.IsRunning = false;
                    mSearchBar.IsVisible = true;
                    mSearchBar.IsEnabled = true;
                    btnBack.IsEnabled = true;
                    await NavigationManager.Instance.StopLoader();
                }
            }
            else if (e.PropertyName.Equals("NoDataAvailable") && viewModel.NoDataAvailable)
            {
                mSearchBar.Unfocus();
                activityIndicator.IsVisible = false;
                activityIndicator.IsRunning = false;
                activityIndicator_down.IsVisible = false;
                activityIndicator_down.IsRunning = false;
                mSearchBar.IsVisible = true;
                mSearchBar.IsEnabled = true;
                await ShowMessage(AppResources.no_search_field_alert);
                await NavigationManager.Instance.StopLoader();
            }
            else if (e.PropertyName.Equals("NoDataAvailable") && !viewModel.NoDataAvailable)
            {
                mSearchBar.Unfocus();
                activityIndicator.IsVisible = false;
                activityIndicator.IsRunning = false;
                activityIndicator_down.IsVisible = false;
                activityIndicator_down.IsRunning = false;
                mSearchBar.IsVisible = true;
                mSearchBar.IsEnabled = true;
                await ShowMessage(AppResources.no_data_available_alert);
                activityIndicator_down.IsVisible = false;
                activityIndicator_down.IsRunning = false;
                await NavigationManager.Instance.StopLoader();
            }
            else if (e.PropertyName.Equals("Status") && !viewModel.Status)
            {
                await ShowMessage(AppResources.trylater_err_msg_);
                await NavigationManager.Instance.StopLoader();
            }
        }

        /// <summary>
        /// On iOS an alert popup is shown for one second and removed first; the toast after it is
        /// shown on every platform.
        /// </summary>
        private static async Task ShowMessage(string message)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                await PopupNavigation.PushAsync(new iOSAlertPopup(message));
                await Task.Delay(1000);
                await PopupNavigation.PopAsync();
            }
            DependencyService.Get<IToastMessage>().ShowShortAlert(message);
        }

        private async void BackButtonTapped(object sender, EventArgs e)
        {
            await ClosePopup();
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the popup closes only through the
        /// back control or Done.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Highlights the tapped cell and clears the previous highlight; lastCell changes only when
        /// the tapped cell has a view.
        /// </summary>
        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            if (lastCell != null)
            {
                lastCell.View.BackgroundColor = Color.Transparent;
            }
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = Color.FromHex("#a6fd87");
                lastCell = viewCell;
            }
        }
    }
}
