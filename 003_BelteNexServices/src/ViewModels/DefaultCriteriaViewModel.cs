/*
 * Requests the default criteria list through an IDefaultCriteriaService and exposes a Status flag
 * that raises PropertyChanged when set. If no service is given,
 * ServiceFactory.CreateDefaultCriteriaService builds one from this view model.
 * GetDefaultCriteriaListCommand then calls the service with no arguments.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Services;
using BelteNex.Services.Models;

namespace BelteNex.Services.ViewModels
{
    public class DefaultCriteriaViewModel : INotifyPropertyChanged
    {
        private readonly IDefaultCriteriaService _service;

        private bool _status = false;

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

        public DefaultCriteriaViewModel(IDefaultCriteriaService service = null)
        {
            _service = service;

            if (_service == null)
            {
                _service = ServiceFactory.CreateDefaultCriteriaService(this); 
            }
        }

        public Action GetDefaultCriteriaListCommand => () =>
        {
            _service.GetDefaultCriteriaList();
        };

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private, so notifications come only from the Status setter, and nothing is raised when
        /// there are no subscribers.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }



}
