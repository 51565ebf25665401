/*
 * Contract with one parameterless call that loads the default criteria list.
 */
namespace BelteNex.Services
{
    public interface IDefaultCriteriaService
    {
        void GetDefaultCriteriaList();
    }
}
