/*
 * AutoCompleteInput carries a criterion id, search text, integer start and limit, and a data area.
 * SetIconModel pairs a criterion value with an image.
 */
namespace BelteNex.Services.Models
{
    public class AutoCompleteInput
    {
        public string criterionId { get; set; }
        public string searchStr { get; set; }
        public int start { get; set; }
        public int limit { get; set; }
        public int dataAreaId { get; set; }
    }

    public class SetIconModel
    {
        public string CritValue { get; set; }
        public string Image { get; set; }
        public SetIconModel(string critValue, string image)
        {
            CritValue = critValue;
            Image = image;
        }

        public override string ToString()
        {
            // Example: values A and B give "CritValue: A Image : B".
            return string.Format("CritValue: {0} Image : {1}", CritValue, Image);
        }
    }
}
