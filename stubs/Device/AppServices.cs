// Phone stand-in (stubs/Device): the platform services BelteNex gets from DependencyService, as
// the Android part would register them: toasts, offline files, location settings, the device
// and the photo picker.
using System;
using System.IO;
using System.Threading.Tasks;
using BelteNex.Services.Interfaces;
using Plugin.DeviceInfo;
using Plugin.Geolocator;
using Xamarin.Essentials;

namespace BelteNex.PhoneStandIn
{
    /// <summary>Prints toasts as TOAST: text.</summary>
    sealed class ToastMessage : IToastMessage
    {
        readonly Phone _phone;

        public ToastMessage(Phone phone) { _phone = phone; }

        public void ShowLongAlert(string message) => _phone.ShowToast(message);

        public void ShowShortAlert(string message) => _phone.ShowToast(message);
    }

    /// <summary>Text files by name in the phone's data folder.</summary>
    sealed class SaveOfflineData : ISaveOfflineData
    {
        static string PathOf(string filename) => Path.Combine(Phone.DataFolder, filename);

        public void SaveDataIntoLocalFile(string filename, string text)
        {
            Directory.CreateDirectory(Phone.DataFolder);
            File.WriteAllText(PathOf(filename), text);
        }

        public string ReadDataFromLocalFile(string filename)
        {
            var path = PathOf(filename);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
    }

    /// <summary>The phone's location settings: the user switches location on there.</summary>
    sealed class LocationSettingsService : ILocationSettingsService
    {
        readonly Phone _phone;

        public LocationSettingsService(Phone phone) { _phone = phone; }

        public void OpenSettings()
        {
            CrossGeolocator.SetGeolocationEnabled(true);
            _phone.Say("LOCATION SETTINGS opened; the user switched location on");
        }
    }

    sealed class DeviceService : IDeviceService
    {
        public string DeviceId => CrossDeviceInfo.Current.Id;

        public bool IsOnline => Connectivity.NetworkAccess == NetworkAccess.Internet;
    }

    /// <summary>The camera or gallery: returns the file set by the command photo, once.</summary>
    sealed class PhotoPickerService : IPhotoPickerService
    {
        readonly Phone _phone;

        public PhotoPickerService(Phone phone) { _phone = phone; }

        public string NextPhoto { get; set; }

        public Task<string> PickPhotoAsync()
        {
            var photo = NextPhoto;
            NextPhoto = null;
            _phone.Say(photo == null ? "PHOTO: none chosen (use: photo <file>)" : "PHOTO: " + photo);
            return Task.FromResult(photo);
        }
    }
}
