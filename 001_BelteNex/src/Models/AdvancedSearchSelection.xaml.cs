/*
 * Popup page that lets the user pick search criteria from the view model's list, shown grouped by
 * group title and filtered by a search box. The constructor groups the view model's Criterias into
 * CriteriasGroup entries bound to the list view. Typing rebuilds the groups from matching names,
 * and clearing the text rebuilds them from the full list. Done copies each selected criterion into
 * the view model's SelectedCriterias, removes it from the available list, sends "RefreshMainPage"
 * and closes. The back arrow instead sets BackButtonPressed and closes.
 */
using Plugin.GoogleAnalytics;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BelteNex.ModelClasses;
using BelteNex.Services.ModelClasses;
using BelteNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex.Models
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedSearchSelection : PopupPage
    {

        public ObservableCollection<CriteriasGroup> Criterias { get; private set; } = new ObservableCollection<CriteriasGroup>();
        public CriteriaTree Adm { get; set; }
        public ObservableCollection<CriteriaTree> AdmObj { get; set; }
        public ObservableCollection<CriteriaTree> CriteriaTreeList { get; set; }
        public System.Action<object> ApiCallBack { get; set; }
        public IEnumerable<IGrouping<string, SelectableItemWrapper<CriteriaTree>>> CriteriaGroup;
        BelteNex.Popup.TDLoader tDLoader;
        private CriteriaViewModel _criteriaviewModel;
        public AdvancedSearchSelection(CriteriaViewModel viewModel)
        {

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            mSearchBar.HeightRequest = 40;
            tDLoader = new Popup.TDLoader();
            this.BindingContext = viewModel;
            _criteriaviewModel = viewModel;

            // Grouping is keyed by Data.groupTitle, so each distinct title becomes one header in
            // the list view.
            CriteriaGroup = _criteriaviewModel.Criterias.GroupBy(x => x.Data.groupTitle);
            GroupCriterias(CriteriaGroup);
            NavigationManager.Instance.StopLoader();
            // With this set to false, the popup closes only through Done or the back arrow.
            CloseWhenBackgroundIsClicked = false;
        }
        /// <summary>
        /// Appends one CriteriasGroup per grouping to Criterias and rebinds the list. Callers
        /// replace Criterias with a fresh collection first, or the earlier groups would stay
        /// listed.
        /// </summary>
        private void GroupCriterias(IEnumerable<IGrouping<string, SelectableItemWrapper<CriteriaTree>>> crGroup)
        {
            foreach (var criteria in crGroup)
            {
                var groupItems = new ObservableCollection<SelectableItemWrapper<CriteriaTree>>(criteria);
                Criterias.Add(new CriteriasGroup(criteria.Key, groupItems));
			}
            listView.ItemsSource = Criterias;
		}


        async void done_Clicked(object sender, EventArgs e)
        {
            var dataContext = this.BindingContext as CriteriaViewModel;
            var selectedCriterias = listView.SelectedItems.OfType<SelectableItemWrapper<CriteriaTree>>().ToList<SelectableItemWrapper<CriteriaTree>>();
            // A new collection replaces any earlier selection instead of adding to it.
            dataContext.SelectedCriterias = new ObservableCollection<SelectableItemWrapper<CriteriaTree>>();

            foreach (SelectableItemWrapper<CriteriaTree> criteria in selectedCriterias)
            {
                // The source item's values are reset before copying, so each copy starts with
                // empty values and both dates set to today.
                criteria.Data.Value = string.Empty;
                criteria.Data.ToValue = string.Empty;
				criteria.Data.FromDate = DateTime.Now.Date;
				criteria.Data.ToDate = DateTime.Now.Date;
                // A new CriteriaTree is built rather than reusing the selected object, so
                // SelectedCriterias holds separate instances from the ones being removed below.
                dataContext.SelectedCriterias.Add(new SelectableItemWrapper<CriteriaTree>() { ShowDelete = criteria.ShowDelete, Data = new CriteriaTree() { critId = criteria.Data.critId, critName = criteria.Data.critName, CritName = criteria.Data.critName, isDropDown = criteria.Data.isDropDown, isAjax = criteria.Data.isAjax, critType = criteria.Data.critType, oplist = criteria.Data.oplist, Operator = criteria.Data.Operator, Operators = criteria.Data.Operators,Value = criteria.Data.Value,ToValue = criteria.Data.ToValue ,FromDate = criteria.Data.FromDate,ToDate = criteria.Data.ToDate } });

                // Removing the criterion from the view model's Criterias keeps it from being
                // offered again the next time the popup groups that list.
                dataContext.Criterias.Remove(criteria);
            }
            // If nothing was selected, the popup stays open and an alert is shown.
            if (dataContext.SelectedCriterias.Count > 0)
            {
                dataContext.BackButtonPressed = false;
                MessagingCenter.Send<AdvancedSearchSelection>(this, "RefreshMainPage");
                ClosePopup();
            }
            else
            {
                await DisplayAlert(AppResources.alert_msg, AppResources.err_msg_select, "Ok");
            }

        }

        void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            var criteriaViewModel = this.BindingContext as CriteriaViewModel;
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                // A fresh collection is used so that GroupCriterias does not append the full list
                // onto the previously filtered groups.
                Criterias = new ObservableCollection<CriteriasGroup>();
                CriteriaGroup = _criteriaviewModel.Criterias.GroupBy(x => x.Data.groupTitle);
				GroupCriterias(CriteriaGroup);


				return;

            }
            else
			{
				if (criteriaViewModel.Criterias != null)
				{
					// The match is a case-insensitive substring test on CritName. For example,
					// typing "Dat" keeps "Start date" and drops "Name".
					CriteriaGroup = criteriaViewModel.Criterias.Where(x => x.Data.CritName.ToLower().Contains(e.NewTextValue.ToLower())).GroupBy(x => x.Data.groupTitle).ToList();
					Criterias = new ObservableCollection<CriteriasGroup>();
					GroupCriterias(CriteriaGroup);
				}
			}

        }


        void BackButtonTapped(object sender, EventArgs e)
        {
            ((CriteriaViewModel)this.BindingContext).BackButtonPressed = true;
            ClosePopup();
        }

		/// <summary>
		/// Returning true consumes the hardware back button, so the popup stays open.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		
		}

		public async Task ClosePopup()
        {
            // Both click handlers call this method without awaiting it, so the removal finishes
            // after the handler has already returned.
            this.BindingContext = null;
            await Navigation.RemovePopupPageAsync(this);
			MessagingCenter.Unsubscribe<AdvancedSearchSelection>(this, "RefreshMainPage");

		}


	}
}
