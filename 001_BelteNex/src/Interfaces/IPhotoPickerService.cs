using System.Threading.Tasks;

namespace BelteNex
{
    /// <summary>
    /// Takes a photo with the phone, as the platform part registers it.
    /// </summary>
    public interface IPhotoPickerService
    {
        /// <summary>
        /// The path of the photo's file, or null when none was taken.
        /// </summary>
        Task<string> PickPhotoAsync();
    }
}
