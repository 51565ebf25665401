/*
 * Three parameterless calls that fetch the privacy notes, the user manual and the impressum.
 */
namespace BelteNex.Services
{
    public interface IPrivacyImpressumManualService
    {
        void GetPrivacyNotes();
        void GetUserManual();
        void GetImpressum();
    }
}
