/*
 * Fetches store detail records from the details endpoint and turns them into view-model data. The
 * basic, category and own-data fields of a store become one flat category list, and the store
 * photo and extra pictures are downloaded and held as Base64 strings. Both paths share
 * ConfigureRequestLatest, which reads the tdLinxIds field, so that field is set right before each
 * post. NewDetailsByTDlinx fills the bound Model for the first store returned, while
 * GetStoresDetailsForOffline builds one separate view model per returned store and saves them all
 * through the shops data store. Image conversion writes its result into the shared _sb field, and
 * callers read that field right after each call.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Threading.Tasks;
using BelteNex.Services.APIServices;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    /// <summary>
    /// Holds no per-request result besides Model, allStores, tdLinxIds and _sb, so one instance's
    /// requests all share these fields.
    /// </summary>
    public class ShopDetailsService : IShopDetails
    {
        public StoreDetailsViewModel Model { get; set; }
        /// <summary>
        /// Reset to a new empty list by GetStoresDetailsForOffline and handed back by both offline
        /// getters.
        /// </summary>
        List<DetailsModelNew> allStores;
        /// <summary>
        /// Ids inserted into the request query string: a comma-joined string on the offline path,
        /// Model.TDLinx on the single-store path.
        /// </summary>
        object tdLinxIds;

        private readonly IApiRequests apiService;

        /// <summary>
        /// Header values of one store taken by ExtractNewBaseData; PhotoURL here already carries
        /// the PicturesPath prefix, or is "" when the store has no photo. Distinct from
        /// Models.BasicData, which BasicDataCall reads.
        /// </summary>
        private class BasicData
        {
            public string Name { get; set; }
            public string LegalName { get; set; }
            public string FormattedAddress { get; set; }
            public bool HasCheckIns { get; set; }
            public string PicturesPath { get; set; }
            public string PhotoURL { get; set; }
            public bool HasNotifications { get; set; }
        }
        /// <summary>
        /// Falls back to ApiRequests.Instance when no request service is passed; Model stays null
        /// here, which HandleResponseForOffline checks for before touching it.
        /// </summary>
        public ShopDetailsService(string[] allTDLinx, IApiRequests apiRequests = null)
        {
            apiService = apiRequests == null ? ApiRequests.Instance : apiRequests;
        }
        /// <summary>
        /// Same fallback; keeps the view model that NewDetailsByTDlinx reads TDLinx from and
        /// ChangedAPIResponse writes into.
        /// </summary>
        public ShopDetailsService(StoreDetailsViewModel model, IApiRequests apiRequests = null)
        {
            apiService = apiRequests == null ? ApiRequests.Instance : apiRequests;
            this.Model = model;
        }

        /// <summary>
        /// Example: ids {"A1","B2"} are joined to "A1,B2" and sent as ids=A1,B2. The returned list
        /// is the freshly reset allStores; success of the download is reported through
        /// AppConstants.Offline_DownloadSuccess set by HandleResponseForOffline.
        /// </summary>
        public async Task<List<DetailsModelNew>> GetStoresDetailsForOffline(string[] allTDLinx)
        {
            allStores = new List<DetailsModelNew>();

            tdLinxIds = string.Join(",", allTDLinx);
            await apiService.ExecutePostSync(null, ConfigureRequestLatest, HandleResponseForOffline);

            return allStores;
        }
        /// <summary>
        /// Returns the current list without issuing a request.
        /// </summary>
        public async Task<List<DetailsModelNew>> GetStoresDetailsForOfflineResult()
        {
            return allStores;
        }

        /// <summary>
        /// Fire-and-forget. The result comes back only through ChangedAPIResponse setting
        /// Model.Status and Model.IsBusy, so callers should watch those.
        /// </summary>
        public void NewDetailsByTDlinx()
        {
            // Must be set before the post, because ConfigureRequestLatest reads tdLinxIds when
            // building the request.
            tdLinxIds = Model.TDLinx;
            apiService.ExecutePost(null, ConfigureRequestLatest, ChangedAPIResponse);
        }

        void ConfigureRequestLatest(RestRequest request)
        {
            // Example: tdLinxIds "A1,B2" gives "/tdapi/Details/V1/Details?ids=A1,B2", with the ids
            // inserted as they are. The timeout of 600000 milliseconds is ten minutes.
            request.Resource = string.Format("{0}?ids={1}", "/tdapi/Details/V1/Details", tdLinxIds);
            request.AddHeader("ContentType", "application/json");
            request.Timeout = 600000;
        }

        /// <summary>
        /// On a non-OK status it clears Status and IsBusy and logs. Otherwise it parses the first
        /// store, drops "Photo URL" rows, copies header data, converts the photo and copies every
        /// returned record into StoreDetailsLatest. Any exception, including a response that is not
        /// a RestResponse (the 'as' cast gives null), ends in the catch with Status false.
        /// </summary>
        void ChangedAPIResponse(object response)
        {
            try
            {
                var restResponse = response as RestResponse;

                if (restResponse.StatusCode != HttpStatusCode.OK)
                {
                    Model.Status = false;
                    Model.IsBusy = false;
                    Logger.Log(ToString(), " ", restResponse.Content, restResponse.ResponseUri.ToString(), LogType.EXCEPTION);
                    return;

                }
                ObservableCollection<DetailsModelNew> DetailsCollection;
                BasicData bData;
                List<DetailsStoreCategory> categories;
                List<OthersPictureStoreDetails> Multipleimages;
                PopulateShopDetails(restResponse, out DetailsCollection, out bData, out categories, out Multipleimages);
                // The photo is shown as an image in ImagesLatest, so its text row is removed from
                // the category list.
                categories.RemoveAll(x => x.FieldName == "Photo URL");
                Model.StoreCategoriesLatest = categories;
                Model.Name = bData.Name;
                Model.LegalName = bData.LegalName;
                Model.FormattedAddress = bData.FormattedAddress;
                Model.PicturesPath = bData.PicturesPath;
                Model.PhotoURL = bData.PhotoURL;
                if (!string.IsNullOrEmpty(bData.PhotoURL))
                {
                    // The Base64 text is read from _sb; a failed download yields zero bytes, which
                    // encode to "".
                    ConvertImageURLToBase64(bData.PhotoURL);
                    Model.PhotoURL = _sb.ToString();
                }
                // ExtractNewBaseData gives "" rather than null for a missing photo, so this check
                // skips both the no-photo case and a failed download.
                if (Model.PhotoURL != "")
                {
                    // The store photo is appended after the other pictures, so it ends up last in
                    // ImagesLatest.
                    Multipleimages.Add(new OthersPictureStoreDetails(Model.PhotoURL));
                }

                Model.ImagesLatest = Multipleimages;
                Model.HasCheckIns = bData.HasCheckIns;
                Model.HasNotifications = bData.HasNotifications;

                // A new collection per response, filled with field-by-field copies of every
                // returned record, not only the first.
                Model.StoreDetailsLatest = new ObservableCollection<DetailsModelNew>();
                foreach (var storeDetails in DetailsCollection)
                {
                    Model.StoreDetailsLatest.Add(new DetailsModelNew
                    {
                        Name = storeDetails.Name,
                        LegalName = storeDetails.LegalName,
                        FormattedAddress = storeDetails.FormattedAddress,
                        PhotoURL = storeDetails.PhotoURL,
                        PicturePath = storeDetails.PicturePath,
                        CheckInData = storeDetails.CheckInData,
                        BasicData = storeDetails.BasicData,
                        CategoriesData = storeDetails.CategoriesData,
                        HasCheckIns = storeDetails.HasCheckIns,
                        HasNotifications = storeDetails.HasNotifications,
                        OthersPictures = storeDetails.OthersPictures,
                        OwnData = storeDetails.OwnData
                    });
                }
                var data = Model.StoreCategoriesLatest.GroupBy(x => x.CategoryHeader);
                Model.Status = true;
                Model.IsBusy = false;
            }
            catch (Exception ex)
            {
                Logger.Log(ToString(), " ", ex.StackTrace, ex.Message, LogType.EXCEPTION);
                Model.Status = false;
                Model.IsBusy = false;
            }
        }
        /// <summary>
        /// Reads only DetailsCollection[0]; an empty array throws here and lands in the caller's
        /// catch. Rows are added in order basic data (sort from fld_order, ID 0), category data (ID
        /// from categ_id, sort 0), then own data (ID 23, header "Own Data").
        /// </summary>
        void PopulateShopDetails(RestResponse restResponse, out ObservableCollection<DetailsModelNew> DetailsCollection, out BasicData bData, out List<DetailsStoreCategory> categories, out List<OthersPictureStoreDetails> Multipleimages)
        {
            DetailsCollection = JsonConvert.DeserializeObject<ObservableCollection<DetailsModelNew>>(restResponse.Content);
            // Gets overwritten by the caller with categories. Resetting it here only clears old data if
            // deserialization succeeds.
            Model.StoreCategoriesLatest = new List<DetailsStoreCategory>();
            // Must run before the picture loop, which prefixes each picture path with
            // bData.PicturesPath.
            bData = ExtractNewBaseData(DetailsCollection[0]);
            categories = new List<DetailsStoreCategory>();
            // Each of the three tag spellings "<br />", "</br>" and "<br/>" becomes a newline, so
            // "Mo-Fr<br/>Sa" is stored as two lines; a null basic value becomes "".
            foreach (var item in DetailsCollection[0].BasicData)
            {
                if (item != null)
                {
                    categories.Add(new DetailsStoreCategory
                    {
                        sort = item.fld_order,
                        ID = 0,
                        CategoryHeader = item.fld_categ,
                        FieldName = item.fld_desc,
                        Value = (item.fld_value ?? "").Replace("<br />", Environment.NewLine)
                        .Replace("</br>", Environment.NewLine)
                        .Replace("<br/>", Environment.NewLine),
                    });
                 }
            }

            foreach (var item in DetailsCollection[0].CategoriesData)
            {
                if (item != null)
                {
                    categories.Add(new DetailsStoreCategory
                    {
                        ID = item.categ_id,
                        sort = 0,
                        CategoryHeader = item.fld_categ,
                        FieldName = item.fld_desc,
                        Value = item.fld_value.Replace("<br />", Environment.NewLine)
                        .Replace("</br>", Environment.NewLine)
                        .Replace("<br/>", Environment.NewLine),
                    });
                }
            }

            foreach (var item in DetailsCollection[0].OwnData)
            {
                // Own-data rows with an empty or null value are skipped, so they never appear in
                // the list.
                if (item != null && !string.IsNullOrEmpty(item.ColValue))
                {
                    categories.Add(new DetailsStoreCategory
                    {
                        ID = 23,
                        sort = 0,
                        CategoryHeader = "Own Data",
                        FieldName = item.ColDesc,
                        Value = item.ColValue
                    });
                }
            }

            Multipleimages = new List<OthersPictureStoreDetails>();
            foreach (var item in DetailsCollection[0].OthersPictures)
            {
                // The relative picture path gets the store's picture folder in front, e.g. "pics/"
                // + "a.jpg" gives "pics/a.jpg".
                Multipleimages.Add(new OthersPictureStoreDetails(item.ToString())
                {
                    PicPath = bData.PicturesPath + item.PicPath,
                });
            }
            // Second pass downloads each picture and replaces its path with the Base64 text; a
            // failed download leaves "".
            foreach (var item in Multipleimages)
            {
                ConvertImageURLToBase64(item.PicPath);
                item.PicPath = _sb.ToString();
            }
        }

        /// <summary>
        /// Last Base64 result; replaced by every ConvertImageURLToBase64 call, so it must be read
        /// before the next call.
        /// </summary>
        StringBuilder _sb;

        /// <summary>
        /// Downloads synchronously and returns the Base64 text, also leaving it in _sb for callers
        /// that read the field.
        /// </summary>
        public string ConvertImageURLToBase64(string url)
        {
            _sb = new StringBuilder();
            byte[] imageBytes = GetImage(url);

            _sb.Append(Convert.ToBase64String(imageBytes, 0, imageBytes.Length));
            return _sb.ToString();
        }

        /// <summary>
        /// Reads exactly ContentLength bytes. If the server sends no length, ContentLength is -1
        /// and BinaryReader.ReadBytes throws, so this ends in the catch too. Any failure returns an
        /// empty array and sets AppConstants.ValidImageorNot to true.
        /// </summary>
        private byte[] GetImage(string url)
        {
            Stream stream = null;
            byte[] buf;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse response = (HttpWebResponse)req.GetResponse();
                stream = response.GetResponseStream();
                using (BinaryReader br = new BinaryReader(stream))
                {
                    int len = (int)(response.ContentLength);
                    buf = br.ReadBytes(len);
                    br.Close();
                    stream.Close();
                }
                response.Close();
            }
            catch (Exception)
            {
                buf = new byte[0];
                AppConstants.ValidImageorNot = true;
            }

            return buf;
        }


        /// <summary>
        /// Builds one StoreDetailsViewModel per returned store and saves them all at the end. A
        /// non-OK status or any exception sets Offline_DownloadSuccess false; Model is updated in
        /// the catch only when this instance was built with one.
        /// </summary>
        async Task HandleResponseForOffline(object response)
        {
            try
            {
                var restResponse = response as RestResponse;
                if (restResponse.StatusCode != HttpStatusCode.OK)
                {
                    AppConstants.Offline_DownloadSuccess = false;
                    Logger.Log(ToString(), " ", restResponse.Content, restResponse.ResponseUri.ToString(), LogType.EXCEPTION);
                    return;
                }

                var DetailsCollection = JsonConvert.DeserializeObject<ObservableCollection<DetailsModelNew>>(restResponse.Content);

                var storesForOffline = new ObservableCollection<StoreDetailsViewModel>();
                foreach (var data in DetailsCollection)
                {
                    var bData = ExtractNewBaseData(data);

                    // Each store gets its own view model, independent of Model.
                    StoreDetailsViewModel vmStoreDetails = new StoreDetailsViewModel(string.Empty);
                    vmStoreDetails.StoreCategoriesLatest = new List<DetailsStoreCategory>();

                    var categories = new List<DetailsStoreCategory>();
                    // Besides adding rows, this sets vmStoreDetails.TDLinx from the basic row
                    // named "TDLinx".
                    PopulateShopsPrimaryDetails(data, vmStoreDetails, categories);

                    //other pictures
                    var Multipleimages = new List<OthersPictureStoreDetails>();
                    // Also removes the "Photo URL" rows from categories, like ChangedAPIResponse
                    // does.
                    PopulateShopsImages(data, bData, categories, Multipleimages);
                    vmStoreDetails.StoreCategoriesLatest = categories;
                    vmStoreDetails.Name = bData.Name;
                    vmStoreDetails.LegalName = bData.LegalName;
                    vmStoreDetails.FormattedAddress = bData.FormattedAddress;
                    vmStoreDetails.PicturesPath = bData.PicturesPath;
                    vmStoreDetails.PhotoURL = bData.PhotoURL;
                    if (!string.IsNullOrEmpty(bData.PhotoURL))
                    {
                        ConvertImageURLToBase64(bData.PhotoURL);
                        vmStoreDetails.PhotoURL = _sb.ToString();
                    }
                    if (vmStoreDetails.PhotoURL != "")
                    {
                        Multipleimages.Add(new OthersPictureStoreDetails(vmStoreDetails.PhotoURL));
                    }

                    vmStoreDetails.ImagesLatest = Multipleimages;
                    vmStoreDetails.HasCheckIns = bData.HasCheckIns;
                    vmStoreDetails.HasNotifications = bData.HasNotifications;

                    vmStoreDetails.StoreDetailsLatest = new ObservableCollection<DetailsModelNew>();
                    vmStoreDetails.StoreDetailsLatest.Add(new DetailsModelNew
                    {
                        Name = data.Name,
                        LegalName = data.LegalName,
                        FormattedAddress = data.FormattedAddress,
                        PhotoURL = data.PhotoURL,
                        PicturePath = data.PicturePath,
                        CheckInData = data.CheckInData,
                        BasicData = data.BasicData,
                        CategoriesData = data.CategoriesData,
                        HasCheckIns = data.HasCheckIns,
                        HasNotifications = data.HasNotifications,
                        OthersPictures = data.OthersPictures,
                        OwnData = data.OwnData
                    });
                    var groupedCategories = vmStoreDetails.StoreCategoriesLatest.GroupBy(x => x.CategoryHeader);
                    storesForOffline.Add(vmStoreDetails);
                }

                // Saving happens once after the loop, so an exception for any one store skips
                // saving the whole batch.
                CentralDataManager.Instance.ShopsData.SaveStoreDetailsOffline(storesForOffline);
                AppConstants.Offline_DownloadSuccess = true;
            }
            catch (Exception ex)
            {
                AppConstants.Offline_DownloadSuccess = false;
                if (Model != null)
                {
                    Logger.Log(ToString(), " ", ex.StackTrace, ex.Message, LogType.EXCEPTION);
                    Model.Status = false;
                    Model.IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Builds prefixed picture entries, converts each to Base64 through _sb, then drops "Photo
        /// URL" rows from the category list.
        /// </summary>
        private void PopulateShopsImages(DetailsModelNew data, BasicData bData, List<DetailsStoreCategory> categories, List<OthersPictureStoreDetails> Multipleimages)
        {
            foreach (var item in data.OthersPictures)
            {
                this.MultipleImagesCall(bData, Multipleimages, item);
            }

            foreach (var item in Multipleimages)
            {
                ConvertImageURLToBase64(item.PicPath);
                item.PicPath = _sb.ToString();
            }
            categories.RemoveAll(x => x.FieldName == "Photo URL");
        }

        /// <summary>
        /// Appends basic, category and own-data rows in that order, matching the order
        /// PopulateShopDetails uses.
        /// </summary>
        private static void PopulateShopsPrimaryDetails(DetailsModelNew data, StoreDetailsViewModel vmStoreDetails, List<DetailsStoreCategory> categories)
        {
            foreach (var item in data.BasicData)
            {
                BasicDataCall(vmStoreDetails, categories, item);
            }

            foreach (var item in data.CategoriesData)
            {
                CategoriesDataCall(categories, item);
            }

            foreach (var item in data.OwnData)
            {
                OwnDataCall(categories, item);
            }
        }

        /// <summary>
        /// The new entry's path is the picture folder plus the item's relative PicPath.
        /// </summary>
        private void MultipleImagesCall(BasicData bData, List<OthersPictureStoreDetails> Multipleimages, OthersPictureStoreDetails item)
        {
            Multipleimages.Add(new OthersPictureStoreDetails(item.ToString())
            {
                PicPath = bData.PicturesPath + item.PicPath,
            });
        }
        /// <summary>
        /// Skips null items and empty values; kept rows share ID 23 and the header "Own Data".
        /// </summary>
        private static void OwnDataCall(List<DetailsStoreCategory> categories, OwnData item)
        {
            if (item != null && !string.IsNullOrEmpty(item.ColValue))
            {
                categories.Add(new DetailsStoreCategory
                {
                    ID = 23,
                    sort = 0,
                    CategoryHeader = "Own Data",
                    FieldName = item.ColDesc,
                    Value = item.ColValue
                });
            }
        }

        /// <summary>
        /// Converts the same three tag spellings to newlines; sort is 0 and ID comes from categ_id.
        /// </summary>
        private static void CategoriesDataCall(List<DetailsStoreCategory> categories, CategoriesData item)
        {
            if (item != null)
            {
                categories.Add(new DetailsStoreCategory
                {
                    ID = item.categ_id,
                    sort = 0,
                    CategoryHeader = item.fld_categ,
                    FieldName = item.fld_desc,
                    Value = item.fld_value.Replace("<br />", Environment.NewLine)
                        .Replace("</br>", Environment.NewLine)
                        .Replace("<br/>", Environment.NewLine),
                });
            }
        }

        /// <summary>
        /// Adds one basic row with sort taken from fld_order and ID 0, then refreshes TDLinx.
        /// </summary>
        private static void BasicDataCall(StoreDetailsViewModel vmStoreDetails, List<DetailsStoreCategory> categories, Models.BasicData item)
        {
            if (item != null)
            {
                categories.Add(new DetailsStoreCategory
                {
                    sort = item.fld_order,
                    ID = 0,
                    CategoryHeader = item.fld_categ,
                    FieldName = item.fld_desc,
                    Value = (item.fld_value ?? "").Replace("<br />", Environment.NewLine)
                        .Replace("</br>", Environment.NewLine)
                        .Replace("<br/>", Environment.NewLine),
                });
                // Runs after every basic row, so TDLinx stays null until a row named "TDLinx" is
                // added, then keeps the first such row's value.
                vmStoreDetails.TDLinx = categories.FirstOrDefault(c => c.FieldName.Equals("TDLinx"))?.Value;
            }
        }

        /// <summary>
        /// Only the "&lt;br /&gt;" spelling is turned into newlines in the address. Example:
        /// PicturePath "pics/" and PhotoURL "a.jpg" give a PhotoURL of "pics/a.jpg".
        /// </summary>
        private static BasicData ExtractNewBaseData(DetailsModelNew storeDetails)
        {
            var bData = new BasicData();
            bData.FormattedAddress = storeDetails.FormattedAddress.Replace("<br />", Environment.NewLine);
            bData.PicturesPath = storeDetails.PicturePath;
            bData.LegalName = storeDetails.LegalName;
            bData.Name = storeDetails.Name;
            bData.HasCheckIns = storeDetails.HasCheckIns;
            bData.HasNotifications = storeDetails.HasNotifications;
            // The photo URL is relative to PicturesPath. An empty or null value (a shop without
            // photo) becomes empty, so no download is tried.
            if (string.IsNullOrEmpty(storeDetails.PhotoURL))
            {
                bData.PhotoURL = "";
            }
            else
            {
                bData.PhotoURL = bData.PicturesPath + storeDetails.PhotoURL;
            }
            return bData;
        }
    }

}
