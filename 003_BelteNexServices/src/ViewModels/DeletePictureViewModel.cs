/*
 * Deletes a notification image through an INotificationDeletePictureService. The constructor uses
 * a supplied service as is, or builds one from ServiceFactory and sets its Model to this view
 * model. Callers set PictureID, CNID and TDLinx, then run DeleteNotificationCommand, which passes
 * those three values to GetDeleteNotificationImage. DeleteImages and Status raise PropertyChanged
 * when they are replaced.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Services;
using BelteNex.Services.Models;

namespace BelteNex.Services.ViewModels
{
    public class DeletePictureViewModel : INotifyPropertyChanged
    {
        public DeletePictureViewModel(INotificationDeletePictureService service = null)
        {
            _service = service;

            if (_service == null)
            {
                _service = ServiceFactory.CreateNotificationDeletePictureService();
                _service.Model = this;
            }
        }

        private readonly INotificationDeletePictureService _service;


        ObservableCollection<NotificationImage> _images;

        public ObservableCollection<NotificationImage> DeleteImages
        {
            get
            {
                return _images;
            }
            set
            {
                _images = value;
                OnPropertyChanged("DeleteImages");
            }
        }

        /// <summary>
        /// PictureID, TDLinx and CNID raise no change notification; they are read only when
        /// DeleteNotificationCommand runs.
        /// </summary>
        public string PictureID { get; set; }

        public string TDLinx { get; set; }

        public string CNID { get; set; }

        bool _status = false;

        public bool Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                OnPropertyChanged("Status");

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The action's own argument is not passed on, and the service receives PictureID, CNID,
        /// then TDLinx in that order.
        /// </summary>
        public Action<object> DeleteNotificationCommand => (id) =>
        {
            _service.GetDeleteNotificationImage(PictureID,CNID, TDLinx);
        };
    }
}
