/*
 * Pairs a criterion value with an image string, both settable.
 */
namespace BelteNex.Services.Models
{
    public class GetlegendlistModel
    {
        public string CritValue { get; set; }
        public string Image { get; set; }
    }
}
