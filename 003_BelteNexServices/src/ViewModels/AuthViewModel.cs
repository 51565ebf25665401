using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Services;
using BelteNex.Services.Models;
using BelteNex.Services.Utils;

namespace BelteNex.ViewModels
{
    /// <summary>
    /// Sign-in screen state. SignIn and SignOut report through ReasonText, Failed and Status;
    /// Status is raised on every attempt, even when its value does not change.
    /// </summary>
    public class AuthViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The key of the stored e-mail (CryptoCode).
        /// </summary>
        public static string secret = "BelteNexAuth";

        private readonly IAuthService _service;

        private string _emailID;
        private string _userSecret;
        private bool _persistUserDetails;
        private bool _failed;
        private string _progressMessage;
        private bool _isBusy;
        private string _reasonText;
        private bool _status;

        /// <summary>
        /// A supplied service is used as given; with none, the factory makes one for this view
        /// model. A remembered e-mail is filled in.
        /// </summary>
        public AuthViewModel(IAuthService service = null)
        {
            _service = service;

            if (_service == null)
            {
                _service = ServiceFactory.CreateAuthService(this);
                _service.Model = this;
            }
            var props = Globals.ApplicationProperties;
            if (props != null && props.ContainsKey("PersistUserDetails") && Convert.ToBoolean(props["PersistUserDetails"])
                && props.ContainsKey("USER_EMIALID"))
            {
                _persistUserDetails = true;
                _emailID = CryptoCode.Decrypt(props["USER_EMIALID"].ToString(), secret);
            }
        }

        public Action SignIn => () =>
        {
            _service.SignInUser();
        };

        public Action SignOut => () =>
        {
            _service.SignOutSession();
        };

        public string EmailID
        {
            get
            {
                return _emailID;
            }
            set
            {
                _emailID = value;
                OnPropertyChanged("EmailID");
            }
        }

        public string UserSecret
        {
            get
            {
                return _userSecret;
            }
            set
            {
                _userSecret = value;
                OnPropertyChanged("UserSecret");
            }
        }

        public bool PersistUserDetails
        {
            get
            {
                return _persistUserDetails;
            }
            set
            {
                _persistUserDetails = value;
                OnPropertyChanged("PersistUserDetails");
            }
        }

        public bool Failed
        {
            get
            {
                return _failed;
            }
            set
            {
                _failed = value;
                OnPropertyChanged("Failed");
            }
        }

        public string ProgressMessage
        {
            get
            {
                return _progressMessage;
            }
            set
            {
                _progressMessage = value;
                OnPropertyChanged("ProgressMessage");
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public string ReasonText
        {
            get
            {
                return _reasonText;
            }
            set
            {
                _reasonText = value;
                OnPropertyChanged("ReasonText");
            }
        }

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

        /// <summary>
        /// Set by the page before SignIn or SignOut; true signs in against the stored details and
        /// signs out without calling the server.
        /// </summary>
        public bool IsOffline { get; set; }

        public string OsVersion { get; set; }

        public string DeviceId { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
