/*
 * Shows one store's details, loading them either from the open offline set or through a details
 * service that fills a view model. The constructor wires the messages and calls LoadDetails, which
 * takes one of two paths. Offline, it looks up the stored model and calls ShowDetails at once.
 * Online, it creates a fresh StoreDetailsViewModel, listens for its Status change and starts the
 * request. Model_PropertyChanged then either shows the details or shows an error toast.
 * ShowDetails rebuilds the name, address, photo and category labels from the model, and the
 * top-bar handlers only act once a model with data is there.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using BelteNex.Controls;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    /// <summary>
    /// The details of one store, grouped by category, with its photo. Online they come from the
    /// details endpoint; offline, from the details stored with the open offline set.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreDetailInfo : ContentPage
    {
        /// <summary>
        /// Store key used to find the offline entry and handed to the view model, the store menu
        /// popup and the hierarchy page.
        /// </summary>
        private string _tdLinx;
        private bool _offline;
        /// <summary>
        /// Null until a load has run; online it is set before the reply arrives and stays without
        /// data until the service fills it.
        /// </summary>
        private StoreDetailsViewModel model;
        private IShopDetails service;

        public StoreDetailInfo(string tdLinx, bool offline)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            App.StartCheckifOnline(stackToolbarColor, this);
            MessagingCenter.Subscribe<App>(this, "RefreshPage", sender => stackToolbarColor.BackgroundColor = App.CheckIfInternet() ? Color.FromHex("#00F000") : Color.Red);
            // Only the offline case is coloured here; the colour while online is left to
            // StartCheckifOnline and the RefreshPage handler.
            if (!App.CheckIfInternet())
            {
                stackToolbarColor.BackgroundColor = Color.Red;
            }
            _tdLinx = tdLinx;
            _offline = offline;

            // CheckIn and EditOwnField send these after a save, so the details show the change.
            MessagingCenter.Subscribe<CheckIn>(this, "Checkin", (sender) => LoadDetails());
            MessagingCenter.Subscribe<EditOwnField>(this, "EditOwnField", (sender) => LoadDetails());

            // The load starts in the constructor, so the request is already out before the page is
            // pushed.
            LoadDetails();
        }

        private void LoadDetails()
        {
            // This branch serves both a page opened for an offline set and an online page whose
            // connection has dropped; FirstOrDefault takes the first stored entry with a matching
            // TDLinx.
            if (_offline || !App.CheckIfInternet())
            {
                // The callers started the loader; offline there is nothing to wait for.
                model = CentralDataManager.Instance.OfflineData.CurrentOfflineData?.OfflineStoreDetailsList?.FirstOrDefault(S => S.TDLinx == _tdLinx);
                NavigationManager.Instance.StopLoader();
                // With no stored details for this store the page stays empty and only a toast
                // explains why.
                if (model == null)
                {
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.offline_nodata_msg);
                    return;
                }
                ShowDetails();
                return;
            }

            // Each load builds a new model, so a reload after Checkin or EditOwnField starts
            // empty; the handler is attached before the request is sent, so the Status change
            // cannot come before it.
            model = new StoreDetailsViewModel(_tdLinx);
            model.PropertyChanged += Model_PropertyChanged;
            // The service is given the model to fill and reports back only through the model's
            // Status property.
            service = ServiceFactory.CreateShopDetailService(model);
            service.NewDetailsByTDlinx();
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The service sets Status once the model is filled, or on failure.
            if (!e.PropertyName.Equals("Status"))
            {
                return;
            }
            // The service may set Status from any thread, so the loader and the UI work are moved
            // onto the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationManager.Instance.StopLoader();
                if (((StoreDetailsViewModel)sender).Status)
                {
                    ShowDetails();
                }
                else
                {
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                }
            });
        }

        private void ShowDetails()
        {
            // The legal name is shown when it has text; otherwise the plain name is used.
            lblName.Text = string.IsNullOrEmpty(model.LegalName) ? model.Name : model.LegalName;
            lblAddress.Text = model.FormattedAddress;

            // After loading, PhotoURL holds the photo as base64 text.
            if (!string.IsNullOrEmpty(model.PhotoURL))
            {
                var bytes = Convert.FromBase64String(model.PhotoURL);
                // The bytes are decoded once; the stream factory wraps them in a new MemoryStream
                // each time the image source is read.
                imgStore.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
                imgStore.IsVisible = true;
            }
            else
            {
                imgStore.IsVisible = false;
            }

            // Cleared first so that a reload after a check-in or edit replaces the labels instead
            // of appending a second copy; a null category list leaves the section empty.
            stackDetails.Children.Clear();
            if (model.StoreCategoriesLatest == null)
            {
                return;
            }
            // GroupBy keeps the order in which each header first appears and the list order within
            // a group: fields with headers A, B, A give header A with two fields, then B with one.
            foreach (var category in model.StoreCategoriesLatest.GroupBy(C => C.CategoryHeader))
            {
                stackDetails.Children.Add(new Label
                {
                    Text = category.Key,
                    FontFamily = "AtrikBold",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#333333"),
                    Padding = new Thickness(5),
                    Margin = new Thickness(0, 5, 0, 0)
                });
                foreach (var field in category)
                {
                    // Each field becomes one line such as "Size: 40" for FieldName "Size" and
                    // Value "40".
                    stackDetails.Children.Add(new Label
                    {
                        Text = field.FieldName + ": " + field.Value,
                        FontFamily = "AtrikRegular",
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        TextColor = Color.Black
                    });
                }
            }
        }

        private async void OnStoreImageTapped(object sender, EventArgs e)
        {
            // Tapping the photo does nothing until the model has at least one gallery image.
            if (model?.ImagesLatest == null || model.ImagesLatest.Count == 0)
            {
                return;
            }
            await PopupNavigation.Instance.PushAsync(new MultipleStoreImages(model.PhotoURL, model.ImagesLatest));
        }

        protected async void OnStoreMenu(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // The menu needs the loaded details (address, check-ins, notifications).
            if (model == null || string.IsNullOrEmpty(model.Name))
            {
                return;
            }
            await PopupNavigation.Instance.PushAsync(new StoreMenuItemPopUp(_tdLinx, model.FormattedAddress, model, null));
        }

        protected async void OnStoreHierarchies(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // Inside StoreAndHierrachyTabbedPage the hierarchy is the next page of the carousel.
            if (Parent is CarouselPage carousel)
            {
                carousel.CurrentPage = carousel.Children.Last();
                return;
            }
            // Outside a carousel, a new tabbed page for this store is built and opened already
            // turned to its last child.
            var tabbedPage = new StoreAndHierrachyTabbedPage(_tdLinx);
            tabbedPage.CurrentPage = tabbedPage.Children.Last();
            await NavigationManager.Instance.PushAsync(tabbedPage);
        }

        protected override bool OnBackButtonPressed()
        {
            // As on the other pages, the top bar's back button is the way off this page.
            return true;
        }

        protected async void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // The top bar stays disabled while the pop runs, so a second tap cannot start a second
            // pop.
            TopBarInfo.IsEnabled = false;
            // These subscriptions are dropped before leaving, so later saves no longer reload this
            // page's details.
            MessagingCenter.Unsubscribe<CheckIn>(this, "Checkin");
            MessagingCenter.Unsubscribe<EditOwnField>(this, "EditOwnField");
            await NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }
    }
}
