/*
 * Sends log entries to the server. Log prefixes the message with the LogType name.
 * LogMessageToServer adds the decrypted user e-mail, the saved country and language and the local
 * time, then posts the entry to the SaveLogs route. The reply only prints "Success" or "Failure"
 * to the console.
 */
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Models;
using BelteNex.Services.Utils;
using BelteNex.ViewModels;
using System;
using System.Text;
using RestSharp;
using Newtonsoft.Json;
using System.Net;
using BelteNex.Services.Data;

namespace BelteNex.Services
{
    public class LoggerService:ILoggerService
    {
        private readonly APIServices.IApiRequests apiService;

        public LoggerService(APIServices.IApiRequests apiRequests=null)
        {
            apiService = apiRequests ?? APIServices.ApiRequests.Instance;
        }
        
        public void Log(string currentPage, string prevPage,string logStack, string message, LogType type)
        {
            StringBuilder sb = new StringBuilder();

            // For example, type EXCEPTION with message "timeout" produces "EXCEPTION: timeout".
            sb.Append(Enum.GetName(typeof(LogType), type)).Append(": ").Append(message);

            LogMessageToServer(currentPage, prevPage, logStack, sb.ToString());
        }

        public void LogMessageToServer(string currentPage, string prevPage, string logStack, string message)
        {
            var settingsData = CentralDataManager.Instance.SettingsData.GetSettings();
            // The settings lookup and the decryption of the "USER_EMIALID" property run before the
            // post, so an error there throws here. Through Logger.Log, that exception is caught
            // and written to the console.
            LogInfo logInfo = new LogInfo
            {
                user = CryptoCode.Decrypt(Globals.ApplicationProperties["USER_EMIALID"].ToString(), AuthViewModel.secret),
                country = settingsData.countryVal,
                language = settingsData.languageVal,
                logTime = DateTime.Now,
                currentPage = currentPage,
                previousPage = prevPage,
                logMessage = message,
                logStack = logStack
            };
            apiService.ExecutePost(logInfo, request =>
                {
                    request.Resource = "/tdapi/TDApiDoc/SaveLogs";
                }, HandleResponse);
        }

        private void HandleResponse(object response)
        {
            RestResponse restResponse = (RestResponse)response;

            if (restResponse.StatusCode == HttpStatusCode.OK)
            {
                Console.WriteLine("Success");
            }
            else
            {
                Console.WriteLine("Failure");
            }
        }
    }
}
