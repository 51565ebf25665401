/*
 * Lets the user switch the data area and fetch default criteria through an IDataAreaService. When
 * no service is supplied, the constructor builds one with ServiceFactory.CreateDataAreaService,
 * passing this view model. UpdateDataAreaCommand sends the current DataAreaID, and
 * GetDefaultCriteriaListCommand asks the service for the default criteria. Status,
 * DefCriteriaStaus and settingsApiCall4DataArea raise PropertyChanged when set, and all three
 * start as false.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Services;
using BelteNex.Services.Models;
using BelteNex.Helpers;

namespace BelteNex.Services.ViewModels
{
    public class DataAreaViewModel : INotifyPropertyChanged
    {
        private readonly IDataAreaService _service;

        private bool _status = false;

        private bool _defCriteriaStaus = false;

        private bool _settingsApiCall4DataArea;


        public bool Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");

            }
        }

        public bool DefCriteriaStaus
        {
            get
            {
                return _defCriteriaStaus;
            }
            set
            {
                _defCriteriaStaus = value;
                RaisePropertyChanged("DefCriteriaStaus");

            }
        }
        public DataAreaViewModel(IDataAreaService service = null)
        {
            _service = service;

            if (_service == null)
            {
                _service = ServiceFactory.CreateDataAreaService(this);
            }
        }

        /// <summary>
        /// DataAreaID is read at call time and raises no notification, so it must be assigned
        /// before this command runs.
        /// </summary>
        public Action UpdateDataAreaCommand => () =>
        {
            _service.UpdateDataArea(DataAreaID);
        };

        public Action GetDefaultCriteriaListCommand => () =>
        {
            _service.GetDefaultCriteria();
        };


        public bool settingsApiCall4DataArea
        {
            get
            {
                return _settingsApiCall4DataArea;
            }
            set
            {
                _settingsApiCall4DataArea = value;
                RaisePropertyChanged("settingsApiCall4DataArea");
            }
        }

       public string DataAreaID { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private, so only this class's own setters can raise the event.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
