/*
 * Runs a page that shows a company hierarchy as a tree: the user picks a company type, expands
 * nodes one level at a time, ticks nodes, and continues to a result list. Each view-model command
 * reports completion by raising PropertyChanged on a boolean status property. The page attaches a
 * handler after invoking the command, and each handler branches on the property name and its
 * value. At startup CallingApi leads to CompanyType_PropertyChanged, then
 * continue_PropertyChanged, then Model_PropertyChangedAsync. selectedNode, currentCompanyName and
 * a global loader overlay are shared across these handlers, and a "RefreshPage" message subscribed
 * in the constructor drives the connectivity colour until OnDisappearing unsubscribes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelteNex.Controls;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Popup;
using BelteNex.Services.Models;
using BelteNex.ViewModels;
using BelteNex.ObteLix;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Diagnostics;
using System.Threading.Tasks;
using System.ComponentModel;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Extensions;
using Page = Xamarin.Forms.Page;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Hierarchies : ContentPage
    {
        /// <summary>
        /// Shared by every handler on the page; its boolean status properties are the completion
        /// signals this page listens for.
        /// </summary>
        private HierarchiesViewModel viewmodel;
        /// <summary>
        /// The tree node waiting for its children. OnExpand sets it and Model_PropertyChangedAsync
        /// fills it. It starts as an empty HierarchyNode, so its Model is checked for null before
        /// use.
        /// </summary>
        private HierarchyNode selectedNode;
        private TDLoader tDLoader;
        /// <summary>
        /// Mirrors the company name chosen in the picker; PickerOkbtn copies it back to the view
        /// model and uses it to look up the hierarchy type id.
        /// </summary>
        string currentCompanyName;
        /// <summary>
        /// Result of the latest connectivity check made in the RefreshPage handler.
        /// </summary>
        bool checkInternet;
        /// <summary>
        /// Holds the groupId of the continue-with group chosen last in OnHierarchiesContinueWith.
        /// </summary>
        private int currentdataArea;

        [Obsolete("Ignore this message!")]
        public Hierarchies()
        {
            // Must run first, because Init and the later lines use elements named in the XAML:
            // stackToolbarColor, TopBarInfo, CompanyAccountPicker and RootNode.
            InitializeComponent();
            Init();
            TopBarInfo.TitleTextHierarchies = AppResources.hierarchy;
            viewmodel = new HierarchiesViewModel(null);
           
            tDLoader = new TDLoader();
            selectedNode = new HierarchyNode();
            // These starting values feed the first loads: HierarchyTypeId until a company type is
            // chosen, and TDLinx when continue_PropertyChanged requests the first level.
            viewmodel.HierarchyTypeId = 1416;
            viewmodel.TDLinx = "00000000";

            // The explicit cast throws if no current location is stored, so shop data must hold
            // one before this page is built.
            Position currentLocation = (Position)CentralDataManager.Instance.ShopsData.CurrentLocation;
            viewmodel.latitude = currentLocation.Latitude;
            viewmodel.longitude = currentLocation.Longitude;

            viewmodel.SelectedTDLinx = new List<string>();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            // The picker is filled before SelectedIndexChanged is hooked up, so setting
            // SelectedItem here does not run AccountTypeChanged.
            CompanyAccountPicker.ItemsSource = viewmodel.CompanyNames;
            CompanyAccountPicker.SelectedItem = viewmodel.CompanyName;

            currentCompanyName = viewmodel.CompanyName;
            CompanyAccountPicker.SelectedIndexChanged += AccountTypeChanged;
            // Starts the startup chain of commands and status handlers described at the top.
            CallingApi();

            // On each RefreshPage message, the toolbar strip turns green and the tree accepts
            // input when online; offline, the strip turns red and the tree is disabled.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
            {
                checkInternet = App.CheckIfInternet();
                if (checkInternet)
                {
                    stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
                    RootNode.IsEnabled = true;
                }
                else
                {
                    RootNode.IsEnabled = false;
                    stackToolbarColor.BackgroundColor = Color.Red;
                }
            });

        }

        [Obsolete("Ignore this message!")]
        private async Task CallingApi()
        {
            
            // The loader stays up until some later handler in the chain stops it.
            NavigationManager.Instance.ShowLoader();
            viewmodel.GetHierarchyCompanyTypeCommand.Invoke();
            viewmodel.PropertyChanged += CompanyType_PropertyChanged;

        }

        [Obsolete("Ignore this message!")]
        private async void CompanyType_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CompanyType_status matters here. True moves on to the continue-with groups and
            // listens for their status. False shows the retry alert, stops the loader and
            // re-enables the top bar. Any other property name does nothing.
            if (e.PropertyName.Equals("CompanyType_status") && viewmodel.CompanyType_status)
            {
                currentCompanyName = viewmodel.CompanyName;
                viewmodel.ContinueWithCommand.Invoke();
                viewmodel.PropertyChanged += continue_PropertyChanged;

            }
            else if (e.PropertyName.Equals("CompanyType_status") && !viewmodel.CompanyType_status)
            {
                await ShowAlert(AppResources.trylater_err_msg_);
                NavigationManager.Instance.StopLoader();
                TopBarInfo.IsEnabled = true;
            }
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();
            // The binding is set only while none exists, so later appearances keep the same view
            // model bound to the tree.
            if (RootNode.BindingContext == null)
            {
                RootNode.BindingContext = viewmodel;

            }
        }

        [Obsolete("Ignore this message!")]
        private async void Model_PropertyChanged_companyType(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("Status") && (viewmodel.Status))
                {
                    currentCompanyName = viewmodel.CompanyName;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await NavigationManager.Instance.StopLoader();
                    }
                }
                

                else
                {
                    await ShowAlert(AppResources.trylater_err_msg_);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.Error);

            }
        }

        [Obsolete("Ignore this message!")]
        private async Task ShowAlert(string alertText)
        {
            // On iOS a popup shows for 1000 ms and then every popup is closed. The toast then
            // shows on every platform, so iOS gets both. Only Android stops the loader here.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup(alertText), true);
                await Task.Delay(1000);
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
            }
            DependencyService.Get<IToastMessage>().ShowLongAlert(alertText);

            if (Device.RuntimePlatform == Device.Android)
            {
                await NavigationManager.Instance.StopLoader();
            }
        }

        [Obsolete("Ignore this message!")]
        public async void OnExpand(object sender, NodeEventArgs e)
        {
            try
            {
                // Children are fetched only on a node's first expansion. The node is remembered
                // for the reply, and the requested level is one below the node: expanding a node
                // with LevelCount 2 sets ForLevel to 3.
                if (!e.Model.ChildrenLoaded)
                {
                    selectedNode = e.Source;
                    viewmodel.ForLevel = e.Model.LevelCount + 1;
                    viewmodel.NextLevelCommand.Invoke(e.Model.TDLinx);
                }
                else
                {
                    NavigationManager.Instance.StopLoader();
                }

            }
            catch (Exception exe)
            {
                // A failure while starting the request stops the loader and only writes the
                // message to the console.
                NavigationManager.Instance.StopLoader();
                Console.WriteLine(exe.Message);
            }
            
        }

        [Obsolete("Ignore this message!")]
        public async void Model_PropertyChangedAsync(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the shared view model also reach this handler; only Status
            // is acted on.
            if (!e.PropertyName.Equals("Status"))
            {
                return;
            }

            try
            {
                if (viewmodel.Status)
                {
                    // New items are attached only when a node is waiting and its TDLinx differs
                    // from the root value set in the constructor. ChildrenLoaded stops OnExpand
                    // from fetching the same node again, and Status is set back to false
                    // afterwards.
                    if (selectedNode.Model != null && !selectedNode.Model.TDLinx.Equals("00000000"))
                    {
                        foreach (HierarchiesViewModel model in viewmodel.NextLevelItems)
                        {
                            selectedNode.Model.Items.Add(model);
                        }

                        selectedNode.Model.ChildrenLoaded = true;
                        viewmodel.Status = false;
                    }

                    // The loader stops if itemsPopulated is true, or if Items is non-null and
                    // itemsPopulated is false. With Items null and itemsPopulated false, the
                    // loader keeps running.
                    if (viewmodel.itemsPopulated)
                    {
                        await NavigationManager.Instance.StopLoader();
                    }

                    if (viewmodel.Items != null)
                    {
                        if (!viewmodel.itemsPopulated)
                        {
                            NavigationManager.Instance.StopLoader();
                        }
                    }
                }
                else
                {
                    NavigationManager.Instance.StopLoader();
                }
            }

            catch (Exception ex)
            {
                // After an exception the loader stays up for two more seconds before it is
                // stopped.
                await Task.Delay(2000);
                NavigationManager.Instance.StopLoader();
            }
            // Reached on every Status path, including the exception path, so the top bar is always
            // usable again after a Status change.
            TopBarInfo.IsEnabled = true;
        }

        [Obsolete("Ignore this message!")]
        private async void continue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // On success this requests the level for viewmodel.TDLinx (the root value at startup)
            // and then listens for Status. On failure it shows the retry alert on both platforms,
            // stops the loader and re-enables the top bar.
            if (e.PropertyName.Equals("ContinueWith_status") && (viewmodel.ContinueWith_status))
            {
                viewmodel.NextLevelCommand.Invoke(viewmodel.TDLinx);
                viewmodel.PropertyChanged += Model_PropertyChangedAsync;

            }
            else if (e.PropertyName.Equals("ContinueWith_status") && !viewmodel.ContinueWith_status)
            {

                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.trylater_err_msg_), true);
                    await Task.Delay(1000);
                    await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                NavigationManager.Instance.StopLoader();
                TopBarInfo.IsEnabled = true;
            }
            
        }

        protected void OnCollapse(object sender, NodeEventArgs e)
        {
        }

        public void OnDownload(object sender, NodeEventArgs e)
        {
        }

        public void OnSelected(object sender, NodeEventArgs e)
        {
            // SelectedTDLinx follows the tick state: a tick adds the node's TDLinx and an untick
            // removes one occurrence of it. OnHierarchiesContinueWith refuses to run while the
            // list is empty.
            if (e.Model.Selected)
            {
                viewmodel.SelectedTDLinx.Add(e.Model.TDLinx);
            }
            else
            {
                viewmodel.SelectedTDLinx.Remove(e.Model.TDLinx);
            }
        }

        [Obsolete("Ignore this message!")]
        protected void OnHierarchiesAccount(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // The picker is refilled from the view model and focused so it opens. On iOS,
            // UpdateMode.WhenFinished makes SelectedIndexChanged fire once when the user finishes,
            // not on every scroll.
            CompanyAccountPicker.ItemsSource = viewmodel.CompanyNames;
            CompanyAccountPicker.SelectedItem = viewmodel.CompanyName;
            currentCompanyName = viewmodel.CompanyName;
            CompanyAccountPicker.Focus();
            if (Device.RuntimePlatform == Device.iOS)
            {
                CompanyAccountPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            }
        }

        [Obsolete("Ignore this message!")]
        private void AccountTypeChanged(object sender, EventArgs e)
        {
            // Requires a valid SelectedIndex, because an index of -1 would make the Items indexer
            // throw. HierarchyTypeId comes from the CompanyType whose TypeName matches. If several
            // match, the last one wins; if none match, the previous id stays.
            CompanyAccountPicker.SelectedItem = CompanyAccountPicker.Items[CompanyAccountPicker.SelectedIndex];
            viewmodel.CompanyName = CompanyAccountPicker.Items[CompanyAccountPicker.SelectedIndex];
            currentCompanyName = viewmodel.CompanyName;
            foreach (CompanyType model in viewmodel.CompaniesType)
            {
                if (currentCompanyName == model.TypeName)
                {
                    viewmodel.HierarchyTypeId = model.TypeId;
                }
            }

            // Resets the tree state and the selection; the chosen type's continue-with groups
            // load first, then (continue_PropertyChanged) its top level.
            viewmodel.ShowExpand = true;
            viewmodel.Isvisible = false;
            viewmodel.itemsPopulated = false;
            viewmodel.Items = null;
            viewmodel.SelectedTDLinx.Clear();
            NavigationManager.Instance.StopLoader();
           viewmodel.ContinueWithCommand.Invoke();
            // The company level for the new type id is requested, and Model_PropertyChangedAsync
            // reacts to its Status.
            viewmodel.HierarchiesCompanyLevelCommand.Invoke(viewmodel.HierarchyTypeId);
            viewmodel.PropertyChanged += Model_PropertyChangedAsync;
        }

        [Obsolete("Ignore this message!")]
        public async void OnHierarchiesContinueWith(object sender, TopMenuBar.TopbarEventArgs e)
        {
            try
            {
            
            // With nothing ticked, the user gets the continue-with alert and no request is sent.
            if (viewmodel.SelectedTDLinx.Count == 0)
            {

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.continue_with_alert), true);
                        await Task.Delay(1000);
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                    }
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.continue_with_alert);
                    return;
                }

                // For this type id the sheet offers only the stores entry. Any answer other than
                // cancel or dismissal (null) sends the result-list request with the same id.
                if (viewmodel.HierarchyTypeId == 10503)
                {
                    var action = await DisplayActionSheet(AppResources.continue_with, AppResources.cancel, null, new[] { AppResources.lbl_stores });
                    if (action == AppResources.cancel || action == null)
                    {
                        await NavigationManager.Instance.StopLoader();
                        return;
                    }
                
                    NavigationManager.Instance.ShowLoader();

                    TopBarInfo.IsEnabled = false;
                    viewmodel.HierarchiesResultListCommand.Invoke(10503);
                    // Removing first keeps one handler when continue-with is tried again after a
                    // failed request.
                    viewmodel.PropertyChanged -= Model_ResultListPropertyChanged;
                    viewmodel.PropertyChanged += Model_ResultListPropertyChanged;

                    return;
                }

                // Labels come from ContinueWithType, and the chosen label is matched against each
                // HierachiesGroup by groupName. For example, choosing a group whose groupId is 4
                // invokes HierarchiesResultListCommand with 4. An answer that matches no group and
                // is not cancel sends nothing.
                var continueWithTypes = viewmodel.ContinueWithType.ToArray();
                var continueWithAction = await DisplayActionSheet(AppResources.continue_with, AppResources.cancel, null, continueWithTypes);
                 foreach (ContinueWithItem model in viewmodel.HierachiesGroup)
                 {
                     if (continueWithAction == model.groupName)
                     {
                        NavigationManager.Instance.ShowLoader();

                        // Saved search fields are cleared before the result list is requested.
                        CentralDataManager.Instance.ShopsData.SaveCurrentSearchFields(null);
                        TopBarInfo.IsEnabled = false;
                        currentdataArea = model.groupId;
                         viewmodel.HierarchiesResultListCommand.Invoke(model.groupId);
                         viewmodel.PropertyChanged -= Model_ResultListPropertyChanged;
                         viewmodel.PropertyChanged += Model_ResultListPropertyChanged;
                     }
                 }

                if (continueWithAction == AppResources.cancel || continueWithAction == null)
                {
                    await NavigationManager.Instance.StopLoader();
                    return;
                }
            }
            catch (Exception exe)
            {
                await NavigationManager.Instance.StopLoader();
                Logger.Log(this.ToString(), string.Empty, exe.StackTrace, exe.Message, LogType.Error);

            }
        }

        [Obsolete("Ignore this message!")]
        public async void Model_ResultListPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Result_Status true saves the page name and loads settings, then pops this page
                // in the callback. False shows the timeout alert. NotFound_status true shows the
                // record-not-available alert and then pops the page. Every other property change
                // on the view model just stops the loader.
                if (e.PropertyName.Equals("Result_Status") && (viewmodel.Result_Status))
                {
                    
                    CentralDataManager.Instance.ShopsData.savePageName("Hierarchies");
                    ServiceFactory.CreateSettingsService().LoadSettings(async () =>
                    {

                        await Navigation.PopAsync();
                        TopBarInfo.IsEnabled = true;
                        NavigationManager.Instance.StopLoader();
                    });
                    return;
                }
                else if (e.PropertyName.Equals("Result_Status") && !viewmodel.Result_Status)
                {
                    NavigationManager.Instance.StopLoader();
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.time_out_alert), true);
                        await Task.Delay(1000);
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                    }
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.time_out_alert);
                    TopBarInfo.IsEnabled = true;
                    return;
                }
                else if (e.PropertyName.Equals("NotFound_status") && (viewmodel.NotFound_status))
                {
                    CentralDataManager.Instance.ShopsData.savePageName("Hierarchies");
                    TopBarInfo.IsEnabled = true;
                    NavigationManager.Instance.StopLoader();
                    // On iOS this path returns after the popup and the pop, so only other
                    // platforms show the toast.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.record_not_available), true);
                        await Task.Delay(1000);
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                        await Navigation.PopAsync();
                        return;
                    }
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.record_not_available);
                    await Navigation.PopAsync();
                    return;

                }
                else
                {
                    await NavigationManager.Instance.StopLoader();
                }
                
            }
            catch (Exception exe)
            {
              Logger.Log(this.ToString(), string.Empty, exe.StackTrace, exe.Message, LogType.Error);

            }
        }

        [Obsolete("Ignore this message!")]
        void PickerOkbtn(object sender, EventArgs e)
        {
            // Applies the name held in currentCompanyName, finds its type id the same way
            // AccountTypeChanged does, and clears the tree. It then requests the root level and
            // the company level under a loader, with Model_PropertyChangedAsync handling Status.
            viewmodel.CompanyName = currentCompanyName;
            foreach (CompanyType model in viewmodel.CompaniesType)
            {
                if (currentCompanyName == model.TypeName)
                {
                    viewmodel.HierarchyTypeId = model.TypeId;
                }
            }

            viewmodel.ShowExpand = true;
            viewmodel.Isvisible = false;
            viewmodel.itemsPopulated = false;
            viewmodel.Items = null;

            NavigationManager.Instance.ShowLoader();
            viewmodel.NextLevelCommand.Invoke("00000000");
            viewmodel.NextLevelCommand.Invoke("00000000");
            viewmodel.HierarchiesCompanyLevelCommand.Invoke(viewmodel.HierarchyTypeId);
            viewmodel.PropertyChanged += Model_PropertyChangedAsync;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the page is left through
            // OnBackButton or a result-list pop.
            return true;
        }


        protected async void OnHierarchiesLegend(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // The legend popup is built for the current HierarchyTypeId and pushed through the Rg
            // popup navigation extension.
            var legendList = new HierarchiesLegendList(viewmodel.HierarchyTypeId);
            await Navigation.PushPopupAsync(legendList);
        }

        private void Init()
        {
            // Passes the toolbar strip and this page to the app-wide online check; the constructor
            // calls this right after InitializeComponent.
            App.StartCheckifOnline(stackToolbarColor, this);
        }

        public async Task FetchLocation()
        {
            try
            {
                // Only when geolocation is enabled: asks for accuracy 100 and waits up to 10000 ms
                // (ten seconds), then overwrites the coordinates that the constructor took from
                // stored shop data. Errors, including a timeout, are logged and leave the old
                // coordinates in place.
                var locator = CrossGeolocator.Current;
                if (locator.IsGeolocationEnabled)
                {
                    locator.DesiredAccuracy = 100;
                    var position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(10000));
                    viewmodel.longitude = position.Longitude;
                    viewmodel.latitude = position.Latitude;
                }
            }
            catch (Exception exe)
            {
                Logger.Log(this.ToString(), string.Empty, exe.StackTrace, exe.Message, LogType.Error);
            }
        }

       
        protected void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // PopAsync is not awaited, so the top bar is re-enabled as soon as the pop starts.
            TopBarInfo.IsEnabled = false;
            NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }

        protected override void OnDisappearing()
        {
            // Drops the RefreshPage subscription made in the constructor.
            MessagingCenter.Unsubscribe<App>(this, "RefreshPage");
        }
    }
}
