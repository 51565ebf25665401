/*
 * One other picture: its path, set by the constructor, an optional image stream, and base64 text
 * that starts empty rather than null.
 */
using System.IO;

namespace BelteNex.Services.Models
{
    public class OthersPictureStoreDetails
    {
        public string base64String { get; set; } = string.Empty;

        public OthersPictureStoreDetails(string picPath)
        {
            PicPath = picPath;
        }

        public string PicPath { get; set; }
        public MemoryStream PhotoImage { get; set; }
    }
}
