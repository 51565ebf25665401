/*
 * Declares a RestSharp-based REST client contract where the caller configures each RestRequest and
 * receives results through handler callbacks instead of return values.
 */
using RestSharp;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BelteNex.Services.APIServices
{
    public interface IApiRequests
    {
        void ApiGetCall(string url, Action<object> callback);

        void ExecuteGet(
            Action<RestRequest> configureRequest,
            Action<object> finalHandler
        );
        void ExecutePost(
            object data,
            Action<RestRequest> configureRequest,
            Action<object> finalHandler
        );
        /// <summary>
        /// The only member returning a Task, so callers can await it.
        /// </summary>
        Task ExecutePostSync(
            object data,
            Action<RestRequest> configureRequest,
            Func<object, Task> finalHandler
        );
    }

}
