/*
 * View model that forwards three requests (privacy notes, imprint, user manual) to a service and
 * holds a Status flag and an HTML string. The constructor uses the injected service or, when none
 * is given, creates one from the factory.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelteNex.Services
{
    /// <summary>
    /// Privacy, Imprssum und User Manual ViewModel
    /// </summary>
    public class PrivacyImpressumManualViewModel : INotifyPropertyChanged
    {
        private readonly IPrivacyImpressumManualService _service;

        public bool Status
        {
            get { return Status1; }
            // Status is stored in Status1; only setting Status raises PropertyChanged for
            // "Status", while assigning Status1 directly raises no notification.
            set { Status1 = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Each get returns a new delegate, and _service is only called when that delegate is
        /// invoked.
        /// </summary>
        public Action GetPrivacyNotes { get { return new Action(() => { _service.GetPrivacyNotes(); }); } }

        public Action GetImpressum { get { return new Action(() => { _service.GetImpressum(); }); } }

        public Action GetUserManual { get { return new Action(() => { _service.GetUserManual(); }); } }


        public string HtmlString { get; set; }

        public bool Status1 { get; set; } = false;

        public PrivacyImpressumManualViewModel(IPrivacyImpressumManualService service = null)
        {
            _service = service;
            if (_service == null)
            {
                // The factory receives this instance, so the created service holds a reference
                // back to this view model.
                _service = ServiceFactory.CreatePrivacyImpressumManualService(this);
            }
        }
    }
}
