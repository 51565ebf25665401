/*
 * Contract for writing text to, and reading text back from, named local files.
 */
namespace BelteNex
{

    public interface ISaveOfflineData
    {
        void SaveDataIntoLocalFile(string filename, string text);
        string ReadDataFromLocalFile(string filename);

    }
}
