/*
 * Stores offline work on the device and replays it to the services when a sync starts. Five pairs
 * of Add/Get methods each serialize a collection to JSON, pass it through CryptoCode with a
 * per-kind key string, and save or read it through the platform ISaveOfflineData service under a
 * fixed file name; the getters fall back to an empty collection. A sync runs InitSync, then
 * SyncCheckInData on a worker task, which in turn starts SyncOwnData on another task. Those two
 * share getDatainOffline and offlineVM through static fields, so SyncOwnData depends on
 * SyncCheckInData and InitSync having filled them first.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using BelteNex.Services.Utils;
using BelteNex.Services.ViewModels;
using System.Collections.ObjectModel;
using BelteNex.Services.Models;
using BelteNex.Services.ModelClasses;
using BelteNex.Services;

namespace BelteNex.Offline
{
    /// <summary>
    /// Static helper with no instance state; everything shared between calls lives in the static
    /// fields below.
    /// </summary>
    public static class OfflineFunctions
    {
        /// <summary>
        /// File names for three of the five kinds; the results list and the full data use literal
        /// names inside their Add and Get methods instead.
        /// </summary>
        public const string EDIT_OWNDAT_FILE = "OfflineEditOwnData.txt";
        public const string CHECKIN_DATA_FILE = "OfflineCheckInData.txt";
        public const string STOREDETAILS_DATA_FILE = "OfflineStoreDetails.txt";
        /// <summary>
        /// These strings are passed as the second argument to CryptoCode.Encrypt and Decrypt, and
        /// each Get passes the same one as its matching Add.
        /// </summary>
        internal static readonly string FullOfflineData = "FullOfflineData";
        internal static readonly string ResultList = "ResultList";
        internal static readonly string StoreDetails = "StoreDetails";
        internal static readonly string OwnData = "OwnData";
        internal static readonly string Checkin = "Checkin";
        /// <summary>
        /// Set by InitSync and handed to every own-data service that SyncOwnData creates.
        /// </summary>
        private static OfflineViewModel offlineVM = null;
        /// <summary>
        /// Filled by SyncCheckInData and later read and written back by SyncOwnData; it is null
        /// until a sync has run.
        /// </summary>
        private static ObservableCollection<FullOfflineData> getDatainOffline = null;
        public static Action OfflineSyncCheck { get; set; }

        /// <summary>
        /// A static constructor runs before the first use of any member of this class, so
        /// Globals.OfflineSync points to InitSync only after OfflineFunctions has been touched.
        /// </summary>
        static OfflineFunctions()
        {
            Globals.OfflineSync = new Action(OfflineFunctions.InitSync);
        }

        public static void AddOfflineEditOwnDataData(ObservableCollection<OwnFieldsViewModel> OwnFieldsData)
        {
            // Serialization and encryption sit outside the try, so an exception from them reaches
            // the caller; only the file save is caught. Passing null serializes to the JSON text
            // null, which GetOfflineOwnData reads back as an empty collection, and the sync relies
            // on this to clear the file.
            string editOwnDataList = CryptoCode.Encrypt(JsonConvert.SerializeObject(OwnFieldsData), OwnData);
            try
            {                         
                    DependencyService.Get<ISaveOfflineData>().SaveDataIntoLocalFile(EDIT_OWNDAT_FILE, editOwnDataList);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public static ObservableCollection<OwnFieldsViewModel> GetOfflineOwnData()
        {
            ObservableCollection<OwnFieldsViewModel> offlineObj = new ObservableCollection<OwnFieldsViewModel>();
            try
            {                      
                    // If the read, the decryption or the parse throws, the catch leaves offlineObj
                    // as the empty collection created above.
                    string saveString = CryptoCode.Decrypt(DependencyService.Get<ISaveOfflineData>().ReadDataFromLocalFile(EDIT_OWNDAT_FILE), OwnData);
                    offlineObj = JsonConvert.DeserializeObject<ObservableCollection<OwnFieldsViewModel>>(saveString);
                    // The stored JSON text null deserializes to null, so it is replaced here and
                    // callers can always enumerate the result.
                    if (offlineObj == null)
                        offlineObj = new ObservableCollection<OwnFieldsViewModel>();
 
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            // Never returns null: either the parsed list or an empty one.
            return offlineObj;
        }

        public static void AddOfflineCheckInData(ObservableCollection<CheckinModel> checkinData)
        {
            // Same pattern as AddOfflineEditOwnDataData; a null argument clears the stored
            // check-ins.
            string checkinList = CryptoCode.Encrypt(JsonConvert.SerializeObject(checkinData), Checkin);
            try
            {                          
                    
                    DependencyService.Get<ISaveOfflineData>().SaveDataIntoLocalFile(CHECKIN_DATA_FILE, checkinList);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public static ObservableCollection<CheckinModel> GetOfflineCheckInDetails()
        {
            ObservableCollection<CheckinModel> offlineObj = new ObservableCollection<CheckinModel>();
            try
            {                      
                    // Same fallback as GetOfflineOwnData, so a missing or unreadable file yields
                    // an empty list.
                    string saveString = CryptoCode.Decrypt(DependencyService.Get<ISaveOfflineData>().ReadDataFromLocalFile(CHECKIN_DATA_FILE), Checkin);
                    offlineObj = JsonConvert.DeserializeObject<ObservableCollection<CheckinModel>>(saveString);
                    if (offlineObj == null)
                        offlineObj = new ObservableCollection<CheckinModel>();
                
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return offlineObj;
        }

        public static void AddOfflineStoreDetails(ObservableCollection<StoreDetailsViewModel> storeDetails)
        {
            string storeDetailslist = CryptoCode.Encrypt(JsonConvert.SerializeObject(storeDetails), StoreDetails);
            try
            {                  
                    DependencyService.Get<ISaveOfflineData>().SaveDataIntoLocalFile(STOREDETAILS_DATA_FILE, storeDetailslist);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public static ObservableCollection<StoreDetailsViewModel> GetOfflineStoreDetails()
        {
            ObservableCollection<StoreDetailsViewModel> offlineObj = new ObservableCollection<StoreDetailsViewModel>();
            try
            {                      
                    string saveString = CryptoCode.Decrypt(DependencyService.Get<ISaveOfflineData>().ReadDataFromLocalFile(STOREDETAILS_DATA_FILE), StoreDetails);
                    offlineObj = JsonConvert.DeserializeObject<ObservableCollection<StoreDetailsViewModel>>(saveString);
                    if (offlineObj == null)
                        offlineObj = new ObservableCollection<StoreDetailsViewModel>();
  
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return offlineObj;
        }

        public static void AddOfflineResultsList(ObservableCollection<ShopInfo> list)
        {
            string saveString = CryptoCode.Encrypt(JsonConvert.SerializeObject(list), ResultList);
            try
            {                   
                    // This literal must match the one in GetOfflineResultsList, because no
                    // constant links the two.
                    DependencyService.Get<ISaveOfflineData>().SaveDataIntoLocalFile("OfflineResultsList.txt", saveString);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public static ObservableCollection<ShopInfo> GetOfflineResultsList()
        {
            ObservableCollection<ShopInfo> offlineObj = new ObservableCollection<ShopInfo>();
            try
            {                    
                    string saveString = CryptoCode.Decrypt(DependencyService.Get<ISaveOfflineData>().ReadDataFromLocalFile("OfflineResultsList.txt"), ResultList);
                    offlineObj = JsonConvert.DeserializeObject<ObservableCollection<ShopInfo>>(saveString);
                    if (offlineObj == null)
                        offlineObj = new ObservableCollection<ShopInfo>();
               
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return offlineObj;
        }

        public static void AddFullOfflineData(ObservableCollection<FullOfflineData> list)
        {
            string saveString = CryptoCode.Encrypt(JsonConvert.SerializeObject(list), FullOfflineData);
            try
            {                 
                    // This literal must match the one in GetFullOfflineData.
                    DependencyService.Get<ISaveOfflineData>().SaveDataIntoLocalFile("OfflineFullData.txt", saveString);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public static ObservableCollection<FullOfflineData> GetFullOfflineData()
        {
            ObservableCollection<FullOfflineData> offlineObj = new ObservableCollection<FullOfflineData>();
            try
            {
                    string saveString = CryptoCode.Decrypt(DependencyService.Get<ISaveOfflineData>().ReadDataFromLocalFile("OfflineFullData.txt"), FullOfflineData);
                    offlineObj = JsonConvert.DeserializeObject<ObservableCollection<FullOfflineData>>(saveString);
                    if (offlineObj == null)
                        offlineObj = new ObservableCollection<FullOfflineData>();
               
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return offlineObj;
        }

        /// <summary>
        /// offlineVM is created before the sync starts because SyncOwnData hands it to every
        /// own-data service. Task.Run runs the chain off the calling thread, so this method
        /// returns at once.
        /// </summary>
        public static async void InitSync()
        {
            offlineVM = new OfflineViewModel();
            System.Threading.Tasks.Task.Run(SyncCheckInData);
        }

        public static async void SyncCheckInData()
        {
            // The full data is kept in the shared field so SyncOwnData can work on the same
            // objects and save them afterwards.
            getDatainOffline = GetFullOfflineData();
            foreach (var store in getDatainOffline)
            {
                var list = store.Offlinecheckin;
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        // Each queued check-in is passed to a newly created check-in service, one
                        // item at a time.
                        ServiceFactory.CreateCheckinService().SaveAddChecking(item);
                    }
                }
                //removing checkin data from offline object after checkin timing sync
                store.Offlinecheckin = null;
            }
            // GetOfflineCheckInDetails never returns null, so this block always runs and the
            // single check-in file is always reset afterwards.
            var readOfflineData = GetOfflineCheckInDetails();
            if (readOfflineData != null)
            {
                foreach (var item in readOfflineData)
                {
                    ServiceFactory.CreateCheckinService().SaveAddChecking(item);
                }
                //removing single offline checkins after offline sync
                AddOfflineCheckInData(null);
            }
            // Own data is started only at this point, after both check-in sources have been handed
            // to the service.
            System.Threading.Tasks.Task.Run(SyncOwnData);
        }

        public static async void SyncOwnData()
        {
            foreach (var store in getDatainOffline)
            {
                var list = store.OfflineOwnField;
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        // A service is built for each item with the shared offlineVM, and only the
                        // item's Items are posted.
                        var ownDataService = ServiceFactory.CreateOwnDataService(item, offlineVM);
                        ownDataService.PostOwnDataByTDLinx(new { Items = item.Items });
                    }
                }
                //removing single offline owndata after offline sync
                store.OfflineOwnField = null;
            }
            // The standalone own-data file is sent after the per-store lists, then cleared with
            // null in the same way as the check-ins.
            var readOfflineObject = GetOfflineOwnData();
            if (readOfflineObject != null)
            {
                foreach (var item in readOfflineObject)
                {
                    var ownDataService = ServiceFactory.CreateOwnDataService(item, offlineVM);
                    ownDataService.PostOwnDataByTDLinx(new { Items = item.Items });
                }
                //removing single offline owndata after offline sync
                AddOfflineEditOwnDataData(null);
            }
            // The full data is saved only after both lists have been nulled in every store. Until
            // this line the file still holds the sent items, so if the chain stops earlier, the
            // next sync sends them again.
            AddFullOfflineData(getDatainOffline);
            // The open set in memory drops the sent items as well, or its next offline save would
            // store them again and the next sync would send them twice.
            var openSet = Services.Data.CentralDataManager.Instance.OfflineData.CurrentOfflineData;
            // CurrentOfflineData can be null, for example when no offline set is open.
            if (openSet != null)
            {
                openSet.Offlinecheckin = null;
                openSet.OfflineOwnField = null;
            }
        }
    }
}
