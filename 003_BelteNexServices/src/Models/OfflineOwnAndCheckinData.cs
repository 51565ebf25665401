/*
 * Pairs a collection of check-in models with a collection of own-field view models, both settable.
 */
using BelteNex.Services.ViewModels;
using System.Collections.ObjectModel;

namespace BelteNex.Services.Models
{
    public class OfflineOwnAndCheckinData
    {
        public ObservableCollection<CheckinModel> checkinList { get; set; }
        public ObservableCollection<OwnFieldsViewModel> EditOwnList { get; set; }
    }
}
