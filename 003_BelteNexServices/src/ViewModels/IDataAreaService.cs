/*
 * Updates the data area by ID and loads the default criteria.
 */
namespace BelteNex.Services.ViewModels
{
    public interface IDataAreaService
    {
        void UpdateDataArea(string dataAreaID); 
        void GetDefaultCriteria();
    }
}
