using Newtonsoft.Json.Linq;
using Plugin.DeviceInfo;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using Plugin.GoogleAnalytics;
using BelteNex.Controls;
using BelteNex.Services;
using BelteNex.Services.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    public partial class EditNotificationLatestPage : ContentPage
    {
        /// <summary>
        /// With deleteImageFlag set, the popup gets the cloned image without the history model and
        /// with false as the last argument. Otherwise it gets the live image and the history model.
        /// The rotator is disabled before either push.
        /// </summary>
        public void EnlargeImage(object sender, EventArgs e)
        {
            if (deleteImageFlag)
            {
                rotator.IsEnabled = false;
                PopupNavigation.PushAsync(new NotificationImagePagePopUp(CloneimageNotification, null, null, false));
            }
            else
            {
                rotator.IsEnabled = false;
                PopupNavigation.PushAsync(new NotificationImagePagePopUp(imageNotification, notificationHistoryByUserModel, null, true));
            }
        }
        private void InternetMessagingCenter()
        {
            // Each "RefreshPage" message from App re-checks connectivity and recolours the
            // toolbar.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
            {
                isOnline = App.CheckIfInternet();
                SetToolBarColor();
            });
        }
        /// <summary>
        /// Any read failure yields an empty string, so callers see an unreadable photo as empty
        /// text.
        /// </summary>
        private string base64Conversion(string imageUrl)
        {
            string base64 = string.Empty;
            try
            {
                 base64 = Convert.ToBase64String(File.ReadAllBytes(imageUrl));
            }
             catch(Exception)
            {
                base64 = string.Empty;
            }
           
            return base64;
        }
        private void CommentBox_Completed(object sender, EventArgs e)
        {
            CommentBox.Unfocus();
            ReviewerCommentGridID.IsVisible = true;
            CheckGeoCodeStackID.IsVisible = true;
            ModifierCommentGridID.IsVisible = true;
        }
        private void CommentBox_Focused(object sender, FocusEventArgs e)
        {
            CommentBox.Focus();
            ReviewerCommentGridID.IsVisible = false;
            CheckGeoCodeStackID.IsVisible = false;
            ModifierCommentGridID.IsVisible = false;
            // The rotator height is 10 while typing and 150 after unfocus.
            rotatorCV.HeightRequest = 10;
        }
        private void CommentBox_Unfocused(object sender, FocusEventArgs e)
        {
            CommentBox.Unfocus();
            ReviewerCommentGridID.IsVisible = true;
            CheckGeoCodeStackID.IsVisible = true;
            ModifierCommentGridID.IsVisible = true;
            rotatorCV.HeightRequest = 150;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Once the page leaves the screen, neither message reaches it.
            MessagingCenter.Unsubscribe<EditNotificationLatestPage>(this, "RefreshEditNotificationPage");
            MessagingCenter.Unsubscribe<App>(this, "RefreshPage");
        }
    }
}
