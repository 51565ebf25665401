/*
 * Shows one notification history entry in a popup: the constructor copies the notifier, formatted
 * date, notifier comment and review comment from the given model into labels, and the close button
 * closes the page.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using BelteNex.Services.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationHistoryPopup : PopupPage
    {
        NotificationHistoryByUserModel _notificationHistoryByUserModel;
        public NotificationHistoryPopup(NotificationHistoryByUserModel notificationHistoryByUserModel)
        {
            InitializeComponent();
            // Tapping the background does not dismiss the popup, so the close button is the way
            // out.
            CloseWhenBackgroundIsClicked = false;
            _notificationHistoryByUserModel = notificationHistoryByUserModel;
            label_NotifiedBy.Text = _notificationHistoryByUserModel.NotifiedBy;
            date_NotifiedBy.Text = _notificationHistoryByUserModel.DateConvertFormat;
            lbl_comment_notifier.Text = _notificationHistoryByUserModel.Comment;
            // The null-conditional call leaves the label text null when there is no review
            // comment, instead of throwing.
            lbl_comment_review.Text = _notificationHistoryByUserModel.ReviewComment?.ToString();
        }

        async void closeButtonTapped(object sender, System.EventArgs e)
        {
            ClosePopup();
        }

        public async System.Threading.Tasks.Task ClosePopup()
        {
            // Pops the topmost popup first, then removes this page by reference.
            await Navigation.PopPopupAsync();
            await Navigation.RemovePopupPageAsync(this);
        }
    }
}
