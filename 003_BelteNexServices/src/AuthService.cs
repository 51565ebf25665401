/*
 * Signs users in online by posting the login form, or offline by checking the entered details
 * against the copy stored by the last successful online sign-in. HandleSignInResponse reads the
 * reply, and on success StoreSession writes the cookies and ids to MySettings and the encrypted
 * email and hashed secret to the application properties. Each successful sign-in, online or
 * offline, also fills the static _last fields. SignInOnOnline uses those fields to repeat the
 * login without touching Model, so it works only after one sign-in in this run. Sign-out clears
 * the local session and, online, first posts a logout.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using BelteNex.Helpers;
using BelteNex.Services.APIServices;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Models;
using BelteNex.Services.Utils;
using BelteNex.ViewModels;

namespace BelteNex.Services
{
    /// <summary>
    /// Signs the user in and out. A successful online sign-in stores the session (cookies, user and
    /// client ids) and the user's details, which the offline sign-in and the silent sign-in after a
    /// reconnect use again.
    /// </summary>
    public class AuthService : IAuthService
    {
        private const string LOGIN_SUCCESS = "Login Success";

        /// <summary>
        /// The details of the last sign-in of this run, for SignInOnOnline.
        /// </summary>
        private static string _lastEmail, _lastSecret, _lastDeviceId, _lastVersion;

        private readonly IApiRequests apiService;

        public AuthService(IApiRequests apiRequests = null)
        {
            // A caller may supply its own IApiRequests; without one the shared instance is used.
            apiService = apiRequests ?? ApiRequests.Instance;
        }

        public AuthViewModel Model { get; set; }

        public void SignInUser()
        {
            // The offline path sends no request and only compares against the stored properties.
            if (Model.IsOffline)
            {
                SignInOffline();
                return;
            }
            PostLogin(Model.EmailID, Model.UserSecret, Model.DeviceId, Model.OsVersion, HandleSignInResponse);
        }

        public void SignInOnOnline(Action onSignInComplete)
        {
            // Nothing to repeat until a sign-in in this run has filled the static details.
            if (_lastEmail == null)
                return;
            // The silent sign-in leaves Model untouched: a failure is simply dropped, and the
            // callback runs only after the session is stored again.
            PostLogin(_lastEmail, _lastSecret, _lastDeviceId, _lastVersion, response =>
            {
                var reply = ReadReply(response);
                if (reply != null && IsSuccess(response, reply))
                {
                    StoreSession((IRestResponse)response, reply, _lastEmail, _lastSecret, null);
                    onSignInComplete?.Invoke();
                }
                return Task.CompletedTask;
            });
        }

        public void SignOutSession()
        {
            // Offline only the local session is cleared; online the logout is posted first and the
            // session is cleared in its reply callback, whose status is not checked.
            if (Model != null && Model.IsOffline)
            {
                MySettings.ClearSession();
                return;
            }
            apiService.ExecutePost(null, request =>
            {
                request.Resource = AppConstants.API_REQUEST_LOGOUT;
            }, response =>
            {
                MySettings.ClearSession();
            });
        }

        private void PostLogin(string email, string userSecret, string deviceId, string version, Func<object, Task> handler)
        {
            // The login uses ExecutePostSync, so its handler returns a Task.
            apiService.ExecutePostSync(null, request =>
            {
                request.Resource = AppConstants.API_REQUEST_LOGIN;
                request.AddParameter(AppConstants.API_REQUEST_USERNAME, email);
                request.AddParameter(AppConstants.API_REQUEST_UP, userSecret);
                request.AddParameter(AppConstants.API_REQUEST_USERDEVICE, deviceId);
                request.AddParameter(AppConstants.API_REQUEST_RESETPREVDEVICE, "false");
                request.AddParameter(AppConstants.API_REQUEST_APIVERSION, version);
            }, handler);
        }

        /// <summary>
        /// The reply, whatever the status; null when the body is not a reply (no reason).
        /// </summary>
        private static LoginResponse ReadReply(object response)
        {
            try
            {
                var restResponse = (IRestResponse)response;
                var reply = JsonConvert.DeserializeObject<LoginResponse>(restResponse.Content);
                // A body with no Reason counts as unreadable, and so does one that fails to parse;
                // both give null, and the sign-in fails with the server error text.
                return reply?.Reason == null ? null : reply;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Only a 200 whose reason is "Login Success" signs the user in.
        /// </summary>
        private static bool IsSuccess(object response, LoginResponse reply)
        {
            // A 200 whose reason is "Wrong password" fails and shows that reason; so does any
            // non-200 reply, even one that says "Login Success".
            return ((IRestResponse)response).StatusCode == HttpStatusCode.OK && reply.Reason == LOGIN_SUCCESS;
        }

        private Task HandleSignInResponse(object response)
        {
            var reply = ReadReply(response);
            if (reply == null)
            {
                Fail("Server error, Please retry!");
            }
            else if (!IsSuccess(response, reply))
            {
                Fail(reply.Reason);
            }
            else
            {
                // The page's persist choice is stored, and the device id and version are kept so
                // SignInOnOnline can send the same request later.
                StoreSession((IRestResponse)response, reply, Model.EmailID, Model.UserSecret, Model.PersistUserDetails);
                _lastDeviceId = Model.DeviceId;
                _lastVersion = Model.OsVersion;
                Model.ReasonText = reply.Reason;
                Model.Failed = false;
                Model.Status = true;
                Model.IsBusy = false;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Signs in against the details stored by the last successful online sign-in.
        /// </summary>
        private void SignInOffline()
        {
            var props = Globals.ApplicationProperties;
            try
            {
                if (props != null && props.ContainsKey("USER_EMIALID") && props.ContainsKey("USER_SECRET")
                    && string.Equals(CryptoCode.Decrypt(props["USER_EMIALID"].ToString(), AuthViewModel.secret), Model.EmailID, StringComparison.OrdinalIgnoreCase)
                    && props["USER_SECRET"].ToString() == HashSecret(Model.EmailID, Model.UserSecret))
                {
                    // Any exception in this block, for example from reading or converting the
                    // stored ids, ends in the failure below.
                    MySettings.UserID = Convert.ToInt32(props["UserID"]);
                    MySettings.ClientID = Convert.ToInt32(props["ClientID"]);
                    // Remembered so the silent sign-in can run against the server once the
                    // connection returns.
                    _lastEmail = Model.EmailID;
                    _lastSecret = Model.UserSecret;
                    _lastDeviceId = Model.DeviceId;
                    _lastVersion = Model.OsVersion;
                    Model.ReasonText = LOGIN_SUCCESS;
                    Model.Failed = false;
                    Model.Status = true;
                    Model.IsBusy = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            Fail("Wrong Login credentials");
        }

        /// <summary>
        /// Status is raised while IsBusy is still true, so the page shows the reason.
        /// </summary>
        private void Fail(string reason)
        {
            Model.ReasonText = reason;
            Model.Failed = true;
            Model.Status = false;
            Model.IsBusy = false;
        }

        /// <summary>
        /// persist null keeps the stored choice (silent sign-in).
        /// </summary>
        private static void StoreSession(IRestResponse response, LoginResponse reply, string email, string userSecret, bool? persist)
        {
            // Only each cookie's name and value are kept, as TDCookie entries.
            MySettings.Cookies = response.Cookies.Select(c => new TDCookie { Name = c.Name, Value = c.Value }).ToList();
            MySettings.UserID = reply.UserID;
            MySettings.ClientID = reply.ClientID;
            _lastEmail = email;
            _lastSecret = userSecret;
            var props = Globals.ApplicationProperties;
            // Without a properties store the session lives only in MySettings and the static
            // fields, and the offline sign-in will find nothing.
            if (props == null)
                return;
            props["TDUserName"] = reply.UserName;
            // The email is stored encrypted with AuthViewModel.secret; the secret itself is never
            // stored, only its hash.
            props["USER_EMIALID"] = CryptoCode.Encrypt(email, AuthViewModel.secret);
            props["USER_SECRET"] = HashSecret(email, userSecret);
            props["UserID"] = reply.UserID;
            props["ClientID"] = reply.ClientID;
            if (persist.HasValue)
                props["PersistUserDetails"] = persist.Value;
            // The save runs only when a handler has been set, and it is not awaited.
            Globals.SavePropertiesAsync?.Invoke();
        }

        /// <summary>
        /// Only this hash of the secret is stored, for the offline sign-in.
        /// </summary>
        private static string HashSecret(string email, string userSecret)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(email.ToLowerInvariant() + "|" + userSecret)));
            }
        }
    }
}
