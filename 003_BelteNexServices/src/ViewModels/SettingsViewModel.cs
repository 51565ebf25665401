/*
 * Holds the settings page state, namely the country and language lists, the chosen pair and its
 * short codes, along with the map-legend state: criteria names, pick lists and icon mappings. The
 * country list is built from the cached settings' CountryLanguageGroup at construction,
 * GetLanguages filters that group by country, and SaveSettings looks up the chosen pair to keep
 * its short codes for LoadSaveSettingCommand, so SaveSettings has to run before that command. The
 * legend commands forward to an ISettingsService, and several of them send the static CriteriaId.
 * The status flags notify on set, while the collections and the remaining auto-properties do not.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using BelteNex.Helpers;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Models;

namespace BelteNex.Services.ViewModels
{
    /// <summary>
    /// The settings page and the map-legend pages. CriteriaId (the legend field) is shared by all
    /// instances. The status flags are raised on every set, so callers see a repeated outcome too.
    /// </summary>
    public class SettingsViewModel : INotifyPropertyChanged
    {
        private bool _status;
        private bool _apiCallStatus;
        private bool _postLegendStatus;
        private bool _legendStatus;
        private bool _getApiStatus;
        private bool _statusVal;
        private bool _emptyData;
        private bool _serverError;
        private bool _getmoreStatus;
        private bool _nomoreData;
        private bool _clearIconApiStatus;
        private bool _settingsStatus;
        private string _currentLanguageShort;

        private readonly ISettingsService _service;
        /// <summary>
        /// Static, so it outlives any single instance and is not reset by the constructor.
        /// </summary>
        private static string _criteriaId;
        /// <summary>
        /// Filled only by SaveSettings; until then both are null, and LoadSaveSettingCommand sends
        /// those nulls.
        /// </summary>
        private string _countryShort, _languageShort;

        public SettingsViewModel(ISettingsService service = null)
        {
            _service = service;

            if (_service == null)
            {
                _service = ServiceFactory.CreateSettingsService();
                _service.Model = this;
            }
            var settings = CentralDataManager.Instance.SettingsData.GetSettings();
            // A null settings object or a null group gives an empty country list. Distinct keeps
            // one entry per country, so rows Germany/German, Germany/English and Austria/German
            // give Germany and Austria.
            Countries = new ObservableCollection<string>((settings?.CountryLanguageGroup ?? new List<CountryLanguage>()).Select(c => c.Country).Distinct());
        }

        /// <summary>
        /// The map-legend field; the same value for every instance.
        /// </summary>
        public string CriteriaId
        {
            get
            {
                return _criteriaId;
            }
            // Raises no PropertyChanged, so a view is not told when the legend field changes.
            set
            {
                _criteriaId = value;
            }
        }

        /// <summary>
        /// Fills Languages with the languages offered for the country.
        /// </summary>
        public void GetLanguages(string country)
        {
            var settings = CentralDataManager.Instance.SettingsData.GetSettings();
            // Matches the country with exact, case-sensitive string equality and keeps each
            // language once; with no settings the result is empty.
            Languages = new ObservableCollection<string>((settings?.CountryLanguageGroup ?? new List<CountryLanguage>())
                .Where(c => c.Country == country).Select(c => c.Language).Distinct());
        }

        /// <summary>
        /// Takes the chosen country and language for LoadSaveSettingCommand; CurrentLanguageShort
        /// becomes the language's culture name.
        /// </summary>
        public void SaveSettings(string country, string language)
        {
            // Set before the lookup, so they hold the given names even when no pair matches.
            SelectedCountry = country;
            SelectedLanguage = language;
            var settings = CentralDataManager.Instance.SettingsData.GetSettings();
            // Here settings and its CountryLanguageGroup are dereferenced directly and must be
            // non-null. Country and language must both match exactly; with no match, pair is null
            // and both short codes become null through ?.
            var pair = settings.CountryLanguageGroup.FirstOrDefault(c => c.Country == country && c.Language == language);
            _countryShort = pair?.CountryShort;
            _languageShort = pair?.LanguageShort;
            // Goes through the property so CurrentLanguageShort raises PropertyChanged; it becomes
            // null when no pair matched.
            CurrentLanguageShort = _languageShort;
        }

        /// <summary>
        /// Saves the country and language given to SaveSettings and this distance; the outcome
        /// is ApiCallStatus.
        /// </summary>
        public Action<int> LoadSaveSettingCommand => (distance4ShopsNearMe) =>
        {
            // Sends whatever short codes the last SaveSettings call stored, or nulls if it was
            // never called.
            _service.PostSetting(_countryShort, _languageShort, distance4ShopsNearMe);
        };

        public Action GetLegendFieldCommand => () =>
        {
            // Among the legend commands, only this one sends no criteria id; it passes
            // MySettings.DataAreaInfo alone.
            _service.GetLegendField(MySettings.DataAreaInfo);
        };

        public Action PostLegendFieldCommand => () =>
        {
            // PostLegendField, GetPickList and GetIconForCriteria all read the static CriteriaId
            // when invoked, so whichever instance set it last decides what is sent.
            _service.PostLegendField(CriteriaId);
        };

        public Action GetPickListCommand => () =>
        {
            _service.GetPickList(CriteriaId, MySettings.DataAreaInfo);
        };

        public Action GetMappingIconCommand => () =>
        {
            _service.GetIconForCriteria(CriteriaId);
        };

        public Action LoadMoreItemsCommand => () =>
        {
            // Passes Searchstr, a fixed 1 and Limit, which is 50 unless changed, together with the
            // shared CriteriaId and DataAreaInfo.
            _service.GetMorePickList(CriteriaId, Searchstr, 1, Limit, MySettings.DataAreaInfo);
        };

        public Action<string> SetMappingIconCommand => (criteriaId) =>
        {
            // Takes its criteria id as an argument instead of the shared CriteriaId, and sends
            // sendMappingIconList as it stands at invoke time, so the list has to be filled first.
            _service.SaveFieldsAndIconsMapping(criteriaId, sendMappingIconList);
        };

        public Action<string> ClearLegendFieldOfIconCommand => (criteriaId) =>
        {
            // Also takes the id as an argument, so clearing can target a field other than the
            // shared CriteriaId.
            _service.ClearIconForCriteria(criteriaId);
        };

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

        public bool ApiCallStatus
        {
            get
            {
                return _apiCallStatus;
            }
            set
            {
                _apiCallStatus = value;
                OnPropertyChanged("ApiCallStatus");
            }
        }

        public bool PostLegendStatus
        {
            get
            {
                return _postLegendStatus;
            }
            set
            {
                _postLegendStatus = value;
                OnPropertyChanged("PostLegendStatus");
            }
        }

        public bool LegendStatus
        {
            get
            {
                return _legendStatus;
            }
            set
            {
                _legendStatus = value;
                OnPropertyChanged("LegendStatus");
            }
        }

        public bool GetApiStatus
        {
            get
            {
                return _getApiStatus;
            }
            set
            {
                _getApiStatus = value;
                OnPropertyChanged("GetApiStatus");
            }
        }

        public bool StatusVal
        {
            get
            {
                return _statusVal;
            }
            set
            {
                _statusVal = value;
                OnPropertyChanged("StatusVal");
            }
        }

        public bool EmptyData
        {
            get
            {
                return _emptyData;
            }
            set
            {
                _emptyData = value;
                OnPropertyChanged("EmptyData");
            }
        }

        public bool ServerError
        {
            get
            {
                return _serverError;
            }
            set
            {
                _serverError = value;
                OnPropertyChanged("ServerError");
            }
        }

        public bool GetmoreStatus
        {
            get
            {
                return _getmoreStatus;
            }
            set
            {
                _getmoreStatus = value;
                OnPropertyChanged("GetmoreStatus");
            }
        }

        public bool NomoreData
        {
            get
            {
                return _nomoreData;
            }
            set
            {
                _nomoreData = value;
                OnPropertyChanged("NomoreData");
            }
        }

        public bool ClearIconApiStatus
        {
            get
            {
                return _clearIconApiStatus;
            }
            set
            {
                _clearIconApiStatus = value;
                OnPropertyChanged("ClearIconApiStatus");
            }
        }

        /// <summary>
        /// Lower-case name, raised as "settingsStatus", so a binding has to use that exact
        /// spelling.
        /// </summary>
        public bool settingsStatus
        {
            get
            {
                return _settingsStatus;
            }
            set
            {
                _settingsStatus = value;
                OnPropertyChanged("settingsStatus");
            }
        }

        public string CurrentLanguageShort
        {
            get
            {
                return _currentLanguageShort;
            }
            set
            {
                _currentLanguageShort = value;
                OnPropertyChanged("CurrentLanguageShort");
            }
        }

        /// <summary>
        /// This and the auto-properties below it, collections included, raise no PropertyChanged.
        /// </summary>
        public string ExceptionStatus { get; set; }

        public bool ToastmsgFlg { get; set; }

        public bool MoreLoader { get; set; }

        public bool CountOfRecords { get; set; }

        public int Limit { get; set; } = 50;

        public string Searchstr { get; set; }

        public string SelectedCountry { get; set; }

        public string SelectedLanguage { get; set; }

        /// <summary>
        /// Built in the constructor, so it is non-null from construction on unless replaced.
        /// </summary>
        public ObservableCollection<string> Countries { get; set; }

        public ObservableCollection<string> Languages { get; set; } = new ObservableCollection<string>();

        public ObservableCollection<CriteriaTree> LegendcriteriaNames { get; set; } = new ObservableCollection<CriteriaTree>();

        public ObservableCollection<PickListRecord> MappingIconList { get; set; } = new ObservableCollection<PickListRecord>();

        public ObservableCollection<GetlegendlistModel> GetMappingIconList { get; set; } = new ObservableCollection<GetlegendlistModel>();

        public ObservableCollection<PickListOfRecord> LegendFieldsData { get; set; } = new ObservableCollection<PickListOfRecord>();

        public ObservableCollection<PickListOfRecord> AutoCompletePickList { get; set; } = new ObservableCollection<PickListOfRecord>();

        public ObservableCollection<PickListOfRecord> TempList { get; set; } = new ObservableCollection<PickListOfRecord>();

        /// <summary>
        /// Read by SetMappingIconCommand when it is invoked; starts empty.
        /// </summary>
        public List<SetIconModel> sendMappingIconList { get; set; } = new List<SetIconModel>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter passes its name as a string, so [CallerMemberName] is not relied on, and
        /// renaming a property means updating its string too.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
