/*
 * Declares one parameterless void method, DismissKeyboard, for implementations.
 */
namespace BelteNex.Interfaces
{
    public interface IKeyBoardDismissService
    {
        void DismissKeyboard();
    }
}
