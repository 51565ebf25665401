using Xamarin.Forms;

namespace BelteNex
{
    public delegate void PlacesRetrievedEventHandler(object sender, AutoCompleteResult result);

    /// <summary>
    /// A search bar that asks for place suggestions as the user types and hands them to
    /// PlacesRetrieved.
    /// </summary>
    public class PlacesBar : SearchBar
    {
        public string ApiKey { get; set; }
        public PlaceType Type { get; set; } = PlaceType.All;
        /// <summary>
        /// Shorter texts ask for nothing.
        /// </summary>
        public int MinimumSearchText { get; set; } = 2;

        public event PlacesRetrievedEventHandler PlacesRetrieved;

        public PlacesBar()
        {
            TextChanged += OnTextChanged;
        }

        async void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue) || e.NewTextValue.Length < MinimumSearchText)
                return;
            var result = await Places.GetPlaces(e.NewTextValue, ApiKey, Type);
            PlacesRetrieved?.Invoke(this, result);
        }
    }
}
