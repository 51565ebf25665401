using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BelteNex.Helpers;
using BelteNex.Services.Data;
using RestSharp;

namespace BelteNex.Services.APIServices
{
    /// <summary>
    /// Wraps RestSharp calls to BASE_URL: it adds the stored cookies and a JSON body, records the
    /// call time, and hands the outcome to callbacks.
    /// </summary>
    public class ApiRequests : IApiRequests
    {
        #region Shared Instance
        private static ApiRequests _instance;
        /// <summary>
        /// Created lazily with no lock, so two threads calling at once for the first time could
        /// each get a separate instance.
        /// </summary>
        public static IApiRequests Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ApiRequests();

                return _instance;
            }
        }
        #endregion

        #region Object Requests

        /// <summary>
        ///     Creates a request and adds cookies needed for authentication
        /// </summary>
        /// <param name="url">Requested url</param>
        /// <param name="method">Get, Post, Head, etc.</param>
        /// <param name="data">Data that will be added (how it is handled depends on the method use and type of data)</param>
        /// <returns></returns>
        private static RestRequest CreateRequest(string url, Method method, object data)
        {
            // Each request stamps the last-call time; callers also stamp it before this, so the
            // final value is the latest one.
            CentralDataManager.Instance.SettingsData.SaveLastAPICallTime(DateTime.Now);
            var request = new RestRequest(url, method);
            //Timeout by miliseconds
            request.Timeout = 120000;
            // Session cookies are read from settings for every request, so a new sign-in applies
            // to the next call.
            AddCookiesFromSettings(request);
            if (data != null)
            {
                // The data object is serialized once and sent as the raw body; a null data sends
                // no body.
                var json = JsonConvert.SerializeObject(data);
                request.AddHeader("ContentType", "application/json");
                request.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);
            }
            return request;
        }
        #endregion

        #region Get Request
        /// <summary>
        ///     Basic Get Request to url
        /// </summary>
        /// <param name="url">Get request url</param>
        /// <param name="callback">Action to do when response is obtained</param>
        public void ApiGetCall(string url, Action<object> callback)
        {
            CentralDataManager.Instance.SettingsData.SaveLastAPICallTime(DateTime.Now);
            // An empty url is passed into CreateRequest in other methods, so the resource there
            // comes from configureRequest instead.
            var restRequest = CreateRequest(url, Method.GET, null);
            var client = new RestClient(AppConstants.BASE_URL);
            // Not awaited; this returns before the response arrives, and the callback runs later.
            GetApiResponse(client, restRequest, callback);
        }

        private static async Task GetApiResponse(RestClient client, RestRequest request, Action<object> successCallback, Action<object> errorCallback = null)
        {
            try
            {
                var response = await client.ExecuteTaskAsync(request);
                // A 500 is only logged and neither callback runs; 200 goes to successCallback, and
                // any other status calls errorCallback with null.
                if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                {
                    Logger.Log(response.Request.Resource, string.Empty, response.ErrorException?.StackTrace?.ToString(), response.ErrorException?.Message, LogType.EXCEPTION);
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        Console.WriteLine("Success " + response.Content);
                        // The callback gets the raw IRestResponse as an object, not a deserialized
                        // model.
                        var output = ParseApiResponse(response);
                        successCallback(output);
                    }
                    else
                    {
                        errorCallback?.Invoke(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(request.Resource, "", ex.StackTrace, ex.Message, LogType.EXCEPTION);
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Parses response from raw json format
        /// </summary>
        /// <param name="restresp">Rest Response</param>
        /// <returns></returns>
        private static object ParseApiResponse(IRestResponse restresp)
        {
            try
            {
                if (restresp.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    Logger.Log(restresp.ResponseUri.ToString(), string.Empty, restresp.ErrorException?.StackTrace?.ToString(), restresp.ErrorException?.InnerException?.ToString(), LogType.EXCEPTION);
                Console.WriteLine("Output Time: " + restresp.Request.Resource + DateTime.Now.ToString());
                return restresp;
            }
            catch (Exception)
            {
                Logger.Log(restresp.ResponseUri.ToString(), string.Empty, restresp.ErrorException?.StackTrace?.ToString(), restresp.ErrorException?.InnerException?.ToString(), LogType.EXCEPTION);
                return null;
            }
        }
        #endregion

        #region POST Requests
        /// <summary>
        ///     Prepares the request to be Get with optional configuration.
        /// </summary>
        /// <param name="configureRequest">An action called to configure the request (may be used for configuring parameters)</param>
        /// <param name="finalHandler">Action to execute with the response (usually displaying it or advancing to next route)</param>
        public void ExecuteGet(Action<RestRequest> configureRequest, Action<object> finalHandler)
        {
            try
            {
                CentralDataManager.Instance.SettingsData.SaveLastAPICallTime(DateTime.Now);
                // The resource is empty here, so configureRequest must set it or the request goes
                // to the bare BASE_URL.
                var request = CreateRequest(string.Empty, Method.GET, null);
                System.Console.WriteLine("API Executing Time: " + request.Resource + "at " + DateTime.Now.ToString());
                configureRequest?.Invoke(request);
                // Not awaited; exceptions thrown later are handled inside DoApiCall, not by this
                // catch.
                DoApiCall(request, finalHandler);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }
        /// <summary>
        ///     Prepares the request to be Posted with optional configuration
        /// </summary>
        /// <param name="data">Data object that is used as the body</param>
        /// <param name="configureRequest">An action called to configure the request (may be used for configuring parameters)</param>
        /// <param name="finalHandler">Action to execute with the response (usually displaying it or advancing to next route)</param>
        public void ExecutePost(Object data, Action<RestRequest> configureRequest, Action<object> finalHandler)
        {
            try
            {
                CentralDataManager.Instance.SettingsData.SaveLastAPICallTime(DateTime.Now);
                // The body is added before configureRequest runs, so that callback can still add
                // parameters or set the resource.
                var request = CreateRequest(string.Empty, Method.POST, data);
                configureRequest?.Invoke(request);
                System.Console.WriteLine("Executing Time: " + DateTime.Now.ToString());
                DoApiCall(request, finalHandler);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        ///     Prepares the request to be Posted with optional configuration.
        /// </summary>
        /// <param name="request">A request that has been prepared)</param>
        /// <param name="finalHandler">Action to execute with the response (usually displaying it or advancing to next route)</param>
        private static async Task DoApiCall(RestRequest request, Action<object> finalHandler)
        {
            CentralDataManager.Instance.SettingsData.SaveLastAPICallTime(DateTime.Now);
            try
            {
                var client = new RestClient(AppConstants.BASE_URL);
                // Every status, including errors, is passed on to finalHandler, which must check
                // StatusCode itself.
                var response = await client.ExecuteTaskAsync(request);
                var output = ParseApiResponse(response);
                // Hand the reply on only after the caller's current work on its thread has finished.
                await Task.Yield();
                finalHandler?.Invoke(output);
            }
            catch (Exception ex)
            {
                Logger.Log(request.Resource.ToString(), " ", ex.StackTrace, ex.Message, LogType.EXCEPTION);
                Console.WriteLine(ex.ToString());
            }
        }
        #endregion

        #region POST Sync
        /// <summary>
        /// ExecutePostSync used for firstcall i.e login by email  
        /// then only it can go for next call
        /// </summary>
        /// <param name="data"></param>
        /// <param name="configureRequest"></param>
        /// <param name="finalHandler"></param>
        public async System.Threading.Tasks.Task ExecutePostSync(object data, Action<RestRequest> configureRequest, Func<object, System.Threading.Tasks.Task> finalHandler)
        {
            CentralDataManager.Instance.SettingsData.SaveLastAPICallTime(DateTime.Now);
            // Built directly rather than through CreateRequest, so no 120000 ms timeout is set and
            // the RestSharp default applies.
            var request = new RestRequest(Method.POST);
            AddCookiesFromSettings(request);
            if (data != null)
            {
                var json = JsonConvert.SerializeObject(data);
                request.AddHeader("ContentType", "application/json");
                request.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);
            }
            configureRequest?.Invoke(request);
            System.Console.WriteLine("Executing Time: " + request.Resource + DateTime.Now.ToString());
            await DoApiCallSync(request, finalHandler);
        }

        private static async Task DoApiCallSync(RestRequest request, Func<object, System.Threading.Tasks.Task> finalHandler)
        {
            CentralDataManager.Instance.SettingsData.SaveLastAPICallTime(DateTime.Now);
            try
            {
                var client = new RestClient(AppConstants.BASE_URL);
                var response = await client.ExecuteTaskAsync(request);
                System.Console.WriteLine("Executing Time: " + request.Resource + DateTime.Now.ToString());
                var output = ParseApiResponse(response);
                // If finalHandler is null, awaiting the null Task throws, and the catch below
                // swallows that.
                await finalHandler?.Invoke(output);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        #endregion

        #region Cookies
        private static void AddCookiesFromSettings(RestRequest request)
        {
            // Reads every stored cookie each time; an empty collection sends the request without
            // cookies.
            foreach (var cookie in MySettings.Cookies)
            {
                request.AddCookie(cookie.Name, cookie.Value);
            }
        }
        #endregion
    }
}
