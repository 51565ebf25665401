/*
 * Creates each service of the app, passing it the view model it will update when the constructor
 * takes one. Each call returns a new instance, so no service state is shared between callers.
 * Methods marked internal can be used only inside this assembly. Services built without a model,
 * such as the result list service, expect the caller to assign one before their replies are
 * handled. Where the constructors shown take an optional IApiRequests, none is passed here, so
 * they use the shared ApiRequests.Instance.
 */
using BelteNex.Services.Models;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.ViewModels;
using BelteNex.ViewModels;

namespace BelteNex.Services
{
    public static class ServiceFactory
    {

        public static IMasterDataService CreateMasterDataService()
        {
            return new MasterDataService();
        }

        /// <summary>
        /// Internal, so only code in this assembly can create this service.
        /// </summary>
        internal static IEditNotificationService CreateEditNotificationService()
        {
            return new EditNotificationService();
        }

        public static IAuthService CreateAuthService(AuthViewModel model)
        {
            // The model is set through the object initializer, not passed to a constructor.
            return new AuthService { Model = model };
        }

        public static ISettingsService CreateSettingsService()
        {
            return new SettingsService();
        }
        public static IAddCheckinService CreateCheckinService()
        {
            return new AddCheckinService();
        }

        internal static IShowStoreHierarchies CreateShowStoreHierarchiesService()
        {
            return new ShowStoreHierarchiesService();
        }

        public static IHierarchyService CreateHierarchiesService()
        {
            return new HierarchyService();
        }
        public static IShopDetails CreateShopDetailService(StoreDetailsViewModel model)
        {
            return new ShopDetailsService(model);
        }

        /// <summary>
        /// offlineVM may be left out and is then passed on as null.
        /// </summary>
        public static IEditOwnService CreateOwnDataService(OwnFieldsViewModel model,  OfflineViewModel offlineVM = null)
        {
            return new OwnFieldService(model, offlineVM);
        }
        public static ICheckInHistoryStore CreateHistoryCheckInService(CheckInHistoryStoreViewModel model)
        {
            return new CheckInHistoryStoreService(model);
        }
        public static ICheckInHistoryUserSelection CreateCheckInHistoryUserSelectionService(CheckInHistoryByUserSelectionVM model)
        {
            return new CheckInHistoryUserSelectionService(model);
        }

        public static INotificationDetailsService CreateNotificationDetailsService(NotificationDetailsVM model)
        {
            return new NotificationDetailsService(model);
        }
        /// <summary>
        /// The returned service has no Model yet. The caller must assign one before calling
        /// GetResultListByQuery, because HandleResponse writes to it.
        /// </summary>
        public static IResultListService CreateResultListService(SearchQueryData searchQueryData)
        {
            return new ResultListService();
        }
        public static ISearchFieldPickerService CreateSearchPickerListService(CriteriaViewModel model)
        {
            // The model is stored directly as the view model; activePickList is set only through
            // the Model setter.
            return new SearchFieldPickerService(model);
        }
        public static ISavedQueryService CreateSavedQueryService(SavedQueriesViewModel model,CriteriaViewModel Cmodel)
        {
            return new SavedQueryService(model,Cmodel);
        }
        public static IOfflineDataSyncService CreateOfflineDataSyncService()
        {
            return new OfflineDataSyncService();
        }

        public static IDataAreaService CreateDataAreaService(DataAreaViewModel dataAreaViewModel)
        {
            return new DataAreaService(dataAreaViewModel);
        }

        public static IDefaultCriteriaService CreateDefaultCriteriaService(DefaultCriteriaViewModel defaultCriteriaViewModel)
        {
            return new DefaultCriteriaService(defaultCriteriaViewModel);
        }
        public static INotificationHistoryByUserService CreateNotificationHistoryByUserService(NotificationHistoryByUserVM model)
        {
            return new NotificationHistoryByUserService(model);
        }

        /// <summary>
        /// Internal, and returns the customer notification criteria service for the missing-store
        /// flow.
        /// </summary>
        internal static INewCustomerNotification CreateMissingStoreService()
        {
            return new CustomerNotificationCriteriaService();
        }

        public static IStoreNotificationHistory CreateStoreNotificationHistoryByUserService(StoreNotificationHistoryVM model)
        {
            return new StoreNotificationHistoryService(model);
        }

        public static INotificationDeletePictureService CreateNotificationDeletePictureService()
        {
            return new NotificationImageDeletionService();
        }

        public static IPrivacyImpressumManualService CreatePrivacyImpressumManualService(PrivacyImpressumManualViewModel privacyImpressumManualViewModel)
        {
            return new PrivacyImpressumManualService(privacyImpressumManualViewModel);
        }
        public static ICaltaviaSearchService CreateCaltaviaSearchPicklistService(CaltaviaSearchPicklistViewModel caltaviaSearchPicklistViewModel)
        {
            return new CaltaviaSearchPicklistService(caltaviaSearchPicklistViewModel);
        }
    }
}
