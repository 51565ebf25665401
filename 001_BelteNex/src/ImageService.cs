using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BelteNex
{
    /// <summary>
    /// Keeps downloaded images as files in the app's local folder, so they can be shown offline.
    /// </summary>
    public static class ImageService
    {
        static readonly HttpClient _client = new HttpClient();

        static string GetPath(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
        }

        /// <summary>
        /// The saved image, or null when none has been saved under that name.
        /// </summary>
        public static ImageSource GetFromDisk(string fileName)
        {
            var path = GetPath(fileName);
            return File.Exists(path) ? ImageSource.FromFile(path) : null;
        }

        public static void SaveToDisk(string fileName, byte[] imageData)
        {
            var path = GetPath(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, imageData);
        }

        public static void ClearFromDisk(string fileName)
        {
            var path = GetPath(fileName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static async Task<byte[]> DownloadImage(string url)
        {
            return await _client.GetByteArrayAsync(url);
        }
    }
}
