namespace BelteNex.Services.ViewModels
{
    /// <summary>
    /// Search-field state that can be handed to the picker service; the service reads nothing from
    /// it.
    /// </summary>
    public class SearchFieldsViewModel
    {
    }
}
