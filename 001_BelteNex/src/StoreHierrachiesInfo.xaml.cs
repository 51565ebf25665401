/*
 * Shows a store's hierarchy tree, address and map location. When online, the constructor creates a
 * view model, starts loading data for the given id and listens for its Status change. The Status
 * handler either hides the tree or binds it, fills the address lines and rebuilds the map around
 * the store's coordinates. OnAppearing shows a loader popup, binds the tree if a successful reply
 * already arrived, and sets the title. A "RefreshPage" message recolors the toolbar by
 * connectivity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BelteNex.Controls;
using BelteNex.Popup;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace BelteNex
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

	public partial class StoreHierrachiesInfo : ContentPage
	{
		ShowStoreHierarchiesViewModel viewmodel;
		Position _MyPosition;
		private bool IsCustomLocation;
		BelteNexMapPin LocationCurrentPin;
		BelteNexMap tdMap;
		bool isOnline;
		TDLoader tDLoader;
		public StoreHierrachiesInfo(string tdLinx)
		{
			InitializeComponent();
			Init();
			isOnline = App.CheckIfInternet();

			NavigationPage.SetHasNavigationBar(this, false);
			tDLoader = new TDLoader();
			if (isOnline)
			{
				viewmodel = new ShowStoreHierarchiesViewModel(null);
				// Loading starts only while Name is still null; otherwise no handler is attached
				// and the page never reacts to Status.
				if (viewmodel.Name == null)
				{
					viewmodel.LoadShowStoreHierarchies(tdLinx);
					// The handler is attached after the load call returns, so only Status changes
					// raised after that point reach Model_PropertyChanged.
					viewmodel.PropertyChanged += Model_PropertyChanged;
				}
			}

			// On each refresh message the toolbar turns green when online and red when offline.
			MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
			{
				isOnline = App.CheckIfInternet();

				if (isOnline)
				{
					stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
				}
				else
				{
					stackToolbarColor.BackgroundColor = Color.Red;
				}

			});
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(tDLoader);//Show pop up loader 
			// The node is bound once the reply has come; binding builds its tree.
			if (RootNode.BindingContext == null && viewmodel != null && viewmodel.Status)
            {

				RootNode.BindingContext = viewmodel;
			}
			// When offline at construction, viewmodel stays null, so the tree is hidden and the
			// title falls back to the detailed-location text.
			if (viewmodel == null || viewmodel.Hierarchy.Count.Equals(0))
			{
				RootNode.IsVisible = false;
				TopBarInfo.NoMenuTitleText = AppResources.Detailed_Location;

			}
			else {
				TopBarInfo.NoMenuTitleText = AppResources.hierarchies_title;
			}
			await Rg.Plugins.Popup.Services.PopupNavigation.RemovePageAsync(tDLoader);
		}

		private async void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only Status changes matter: true means a usable reply; false shows the load-more
			// alert, on iOS also as a popup for about one second.
			if (e.PropertyName.Equals("Status") && viewmodel.Status)
			{
               
				if (viewmodel.Hierarchy.Count.Equals(0))
				{
					RootNode.IsVisible = false;
					TopBarInfo.NoMenuTitleText = AppResources.Detailed_Location;
				}
				else
				{
					if (RootNode.BindingContext == null)
					{
						RootNode.BindingContext = viewmodel;
					}
					RootNode.IsVisible = true;
					TopBarInfo.NoMenuTitleText = AppResources.hierarchies_title;
				}

				if (Device.RuntimePlatform == Device.iOS)
				{
					iosImage.IsVisible = true;
					iosImage.Source = @"Pin_00b.png";

				}
				if (Device.RuntimePlatform == Device.Android)
				{
					androidImage.IsVisible = true;
					androidImage.Source = @"pin_00b.png";
				}
				// Name and Type are joined with no separator.
				AddressFirst.Text = viewmodel.Name + viewmodel.Type;
				AddressSecondLine.Text = viewmodel.address;



				MyPosition = new Position(viewmodel.StoreLatitude, viewmodel.StoreLongitude);
				DisplayingDefaultMap(MyPosition);

			}
			else if (e.PropertyName.Equals("Status") && !viewmodel.Status)
			{

				if (Device.RuntimePlatform == Device.iOS)
				{
					await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.load_more_alert));


					await Task.Delay(1000);
					// PopAllAsync removes every popup, including the loader if it is still shown.
					await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);



				}
				DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.load_more_alert);

			}
		}

		void Init()
		{
			App.StartCheckifOnline(stackToolbarColor, this);
		}
		/// <summary>
		/// Removes any earlier map before building a new one, so repeated Status replies replace
		/// the map instead of stacking maps in myStack. Pin label and type differ per platform; on
		/// other platforms LocationCurrentPin keeps its previous value.
		/// </summary>
		public void DisplayingDefaultMap(Position position)
		{
         

			if (tdMap != null)
		    {
				myStack.Children.Remove(tdMap);
			}

			if (Device.RuntimePlatform == Device.iOS)
			{
				LocationCurrentPin = (new BelteNexMapPin
				{
					Position = position,
					Label = "hier_pin48",
					Address = "",
					Type = PinType.Generic
				});
			}

			if (Device.RuntimePlatform == Device.Android)
			{
				LocationCurrentPin = (new BelteNexMapPin
				{
					Position = position,
					Label = "drawable/hier_pin48",
					Address = "",
					Type = PinType.Place
				});
			}

			tdMap = new BelteNexMap
			{
				MapType = Xamarin.Forms.Maps.MapType.Street,
				HasZoomEnabled = true
			};
			tdMap.Pins.Remove(LocationCurrentPin);

			// The pin is added only when the longitude and the stored MyPosition latitude are both
			// non-zero; for example (0, 12.5) centers the map without a pin. Both branches center
			// on a 200 m radius.
			if (position.Longitude != 0 && MyPosition.Latitude != 0)
			{
				tdMap.Pins.Add(LocationCurrentPin);
				tdMap.ShopPins.Add(LocationCurrentPin);
					
				tdMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(position.Latitude,position.Longitude), Distance.FromMeters(200)));
			}
			else
			{
				tdMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(position.Latitude, position.Longitude), Distance.FromMeters(200)));
			}
			// The location button arms a one-shot callback: the first reported position becomes
			// MyPosition, shows the user and recenters, then the callback clears itself until the
			// button is pressed again.
			tdMap.OnLocationButtonClick = (b, e) =>
			{
				tdMap.OnMapLocationChange = async (lat, lang) =>
				{
					IsCustomLocation = false;
					MyPosition = new Position(lat, lang);
					tdMap.IsShowingUser = true;
					tdMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(lat, lang), Distance.FromMeters(200)));
					tdMap.OnMapLocationChange = null;
				};
			};

			tdMap.VerticalOptions = LayoutOptions.FillAndExpand;
			myStack.Children.Add(tdMap);
			this.Content = myStack;
		}


		/// <summary>
		/// Raises PropertyChanged only while IsCustomLocation is true; the location callback sets
		/// it false before assigning.
		/// </summary>
		public Position MyPosition
		{
			get { return _MyPosition; }
			set
			{
				_MyPosition = value;
               
				if (IsCustomLocation)
				{
					OnPropertyChanged("MyPosition");
				}
			}
		}
		protected void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
		{
			// PopAsync is not awaited, so the top bar is re-enabled as soon as the call returns.
			TopBarInfo.IsEnabled = false;
			NavigationManager.Instance.PopAsync();
			TopBarInfo.IsEnabled = true;
		}
	}
}
