/*
 * Shows a set of notification images in a rotator pop-up and lets the user delete the one in view.
 * The constructor binds the image collection through the delete view model and tracks the rotator
 * position in indexPicture. Deleting asks for confirmation, then either runs the view model's
 * delete command, whose outcome comes back as a Status property change, or removes a picture with
 * id "-1" straight from the collection. Closing sends MessagingCenter messages, adding a refresh
 * message once no images remain.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using BelteNex.Helpers;
using System.Collections.ObjectModel;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using System.Threading.Tasks;
using BelteNex.Popup;

namespace BelteNex
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationImagePagePopUp : PopupPage
	{
		NotificationHistoryByUserModel _notificationHistoryByUserModel;
		StoreDetailsViewModel _storeDetailsViewModel;
		DeletePictureViewModel deleteViewModel;
		bool _missingStore;
		/// <summary>
		/// Index of the image in view, kept current by Rotator_PositionChanged; it picks the image
		/// to delete and to remove.
		/// </summary>
		int indexPicture;
		public NotificationImagePagePopUp(ObservableCollection<NotificationImage> images, NotificationHistoryByUserModel notificationHistoryByUserModel,
			StoreDetailsViewModel storeDetailsViewModel, bool MissingStore = false)
		{
			try
			{

				InitializeComponent();
				deleteViewModel = new DeletePictureViewModel(null);
				_notificationHistoryByUserModel = notificationHistoryByUserModel;
				_storeDetailsViewModel = storeDetailsViewModel;
				_missingStore = MissingStore;

				// The delete icon shows for an open notification raised by the current user, or
				// when the store details carry a TDLinx, or when MissingStore is set.
				if ((_notificationHistoryByUserModel?.Status == "open" && _notificationHistoryByUserModel.NotifiedByID == MySettings.UserID.ToString())
					|| (_storeDetailsViewModel?.TDLinx != null || _missingStore))
				{
					deleteImageID.IsVisible = true;
				}
				var cancel = new TapGestureRecognizer();
				cancel.Tapped += async (s, e) =>
				{
					closepopup();
				};
				iconClose.GestureRecognizers.Add(cancel);
				// Background taps do not close the pop-up, so closing always goes through
				// closepopup and its messages.
				CloseWhenBackgroundIsClicked = false;
				deleteViewModel.DeleteImages = images;
				// The rotator and the view model share one collection, so removing an item from
				// DeleteImages also updates the rotator.
				rotator.ItemsSource = deleteViewModel.DeleteImages;
				rotator.PositionChanged += Rotator_PositionChanged;
				// indexPicture is still 0 here, so the rotator opens on the first image.
				rotator.Position = indexPicture;
				// The delete command reports its outcome through Status, which this handler
				// watches.
				deleteViewModel.PropertyChanged += DeleteViewModel_PropertyChanged;
				NavigationManager.Instance.StopLoader();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}




		private void Rotator_PositionChanged(object sender, PositionChangedEventArgs e)
		{
			indexPicture = e.CurrentPosition;
		}
		async void DeleteImage(object sender, EventArgs e)
		{
			try
			{
				deleteViewModel.PictureID = deleteViewModel.DeleteImages[indexPicture].id;
				deleteViewModel.CNID = _notificationHistoryByUserModel?.Id;
				deleteViewModel.TDLinx = _notificationHistoryByUserModel?.TDLinx;
				string result = string.Empty;
				bool iOSresult = false;
				// On iOS the alert returns a bool; on Android the action sheet returns the chosen
				// button's text. On any other platform result stays empty and iOSresult stays
				// false, so nothing is deleted.
				if (Device.RuntimePlatform == "iOS") // Since DisplayActionSheet not work on ios
				{
					iOSresult = await DisplayAlert("", AppResources._alert4delete, AppResources.yes, AppResources.no);

				}
				else if (Device.RuntimePlatform == "Android")
				{
					result = await DisplayActionSheet(AppResources._alert4delete, AppResources.yes, AppResources.no);
				}
				if (result == AppResources.yes | iOSresult)
				{
					await PerformDeletion(true);
				}
			}
			catch (Exception ex)
			{

				await NavigationManager.Instance.StopLoader();
				closepopup();
				Console.WriteLine(ex.Message);
			}
		}

		async Task PerformDeletion(bool isIOS = false)
		{
			// An id of "-1" skips the delete command; the picture is only removed from the local
			// collection.
			if (deleteViewModel.PictureID != "-1")
			{
				await NavigationManager.Instance.ShowLoader();
				// The loader stays up until DeleteViewModel_PropertyChanged hears of the result
				// and stops it.
				deleteViewModel.DeleteNotificationCommand(null);
			}
			else
			{
				await NavigationManager.Instance.ShowLoader();
				if (isIOS)
				{
					await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup
								(AppResources._alert4deleteSuccess));
					await Task.Delay(1000);
					await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
				}
				else
				{
					DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources._alert4deleteSuccess);
				}
				deleteViewModel.DeleteImages.RemoveAt(indexPicture);
				// Removing the last image closes the pop-up; closepopup then sees zero images and
				// sends the refresh message.
				if (deleteViewModel.DeleteImages.Count < 1)
				{
					closepopup();
				}
				await NavigationManager.Instance.StopLoader();
			}
		}

		async void DeleteViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
				// Only Status changes matter; true means the delete succeeded.
				if (e.PropertyName.Equals(nameof(deleteViewModel.Status)))
				{
					if (deleteViewModel.Status)
					{

						await NavigationManager.Instance.StopLoader();
						if (Device.RuntimePlatform == "iOS")
						{
							await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup
								(AppResources._alert4deleteSuccess));
							await Task.Delay(1000);
							await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
						}
						DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources._alert4deleteSuccess);
						// Uses the position at the moment the result arrives to pick which image
						// to remove.
						deleteViewModel.DeleteImages.RemoveAt(indexPicture);
						if (deleteViewModel.DeleteImages.Count < 1)
						{
							closepopup();
						}
					}
					else
					{

						// On failure the images stay as they are and a try-later message is shown.
						if (Device.RuntimePlatform == "iOS")
						{
							await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup
								(AppResources.trylater_err_msg_));
							await Task.Delay(1000);
							await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
						}
						DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
						await NavigationManager.Instance.StopLoader();
					}
				}
			}
			catch (Exception ex)
			{

				closepopup();
				Console.WriteLine(ex.Message);
			}
		}
		public async Task closepopup()
		{
			try
			{
				MessagingCenter.Send<NotificationImagePagePopUp>(this, "ImageEnableTrue");
				// The refresh message goes out only once every image has been deleted.
				if (deleteViewModel.DeleteImages.Count < 1)
				{
					MessagingCenter.Send<NotificationImagePagePopUp>(this, "RefreshMainPage");
				}
				if (Device.RuntimePlatform == "Android")
				{
					await Navigation.RemovePopupPageAsync(this);
				}

				if (Device.RuntimePlatform == "iOS")
				{
					await Navigation.RemovePopupPageAsync(this);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<NotificationImagePagePopUp>(this, "RefreshMainPage");
		}

	}
}
