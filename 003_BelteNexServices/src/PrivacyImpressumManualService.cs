/*
 * Fetches the Impressum, the privacy notes and the user manual as HTML in the user's language.
 * Each of the three public methods issues a GET whose path ends in the language value from the
 * settings. All three share HandleCriteriaResponse, which writes into the one view model given to
 * the constructor, so HtmlString holds whichever document's successful reply was handled last.
 */
namespace BelteNex.Services
{
    using RestSharp;
    using System.Net;
    using BelteNex.Services.Data;
    using Newtonsoft.Json;
    using BelteNex.Services.Models;
    using BelteNex.Services.APIServices;

    public class PrivacyImpressumManualService : IPrivacyImpressumManualService
    {
        #region Private Data

        private readonly PrivacyImpressumManualViewModel privacyImpressumManualViewModel;
        private readonly IApiRequests apiService;

        #endregion

        #region Constructor

        public PrivacyImpressumManualService(PrivacyImpressumManualViewModel privacyImpressumManualViewModel, IApiRequests apiRequests = null)
        {
            apiService = apiRequests ?? ApiRequests.Instance;
            this.privacyImpressumManualViewModel = privacyImpressumManualViewModel;
        }

        #endregion

        #region Function to call API GET Criteria
        public void GetImpressum()
        {
            apiService.ExecuteGet((request) =>
            {
                // The language is read from the settings when the request is configured, so a
                // change in settings applies to the next request.
                request.Resource = "/tdapi/TDApiDoc/Impressum/" +
                CentralDataManager.Instance.SettingsData.GetSettings().languageVal;
            }, this.HandleCriteriaResponse);
        }

        public void GetPrivacyNotes()
        {
            apiService.ExecuteGet((request) =>
            {
                request.Resource = "/tdapi/TDApiDoc/PricvacyNotes/" +
                CentralDataManager.Instance.SettingsData.GetSettings().languageVal;
            }, this.HandleCriteriaResponse);
        }
        #endregion

        #region HandleCriteria Response
        private void HandleCriteriaResponse(object response)
        {
            RestResponse restResponse = (RestResponse)response;
            if (restResponse.StatusCode == HttpStatusCode.OK)
            {
                // The body is a JSON string literal, so it is deserialized to string to drop the
                // quotes and unescape it; "\"<p>Hi</p>\"" becomes <p>Hi</p>.
                var unpackedResponse = JsonConvert.DeserializeObject<string>(restResponse.Content);
                this.privacyImpressumManualViewModel.HtmlString = unpackedResponse;
                this.privacyImpressumManualViewModel.Status = true;
            }
            else
            {
                // A failed reply leaves the previous HtmlString in place.
                this.privacyImpressumManualViewModel.Status = false;
            }
        }
        #endregion

        #region Function to call API GET Criteria

        public void GetUserManual()
        {
            apiService.ExecuteGet((request) =>
            {
                request.Resource = "/tdapi/TDApiDoc/Manual/" +
                CentralDataManager.Instance.SettingsData.GetSettings().languageVal;
            }, this.HandleCriteriaResponse);
        }
        #endregion
    }
}
