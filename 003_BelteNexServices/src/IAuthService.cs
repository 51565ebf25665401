/*
 * Authentication contract around a shared AuthViewModel, where only the online sign-in reports
 * completion, through a callback.
 */
using System;
using BelteNex.ViewModels;

namespace BelteNex.Services
{
    public interface IAuthService
    {
        AuthViewModel Model { get; set; }
        void SignInUser();
        void SignInOnOnline(Action onSignInComplete);
        void SignOutSession();
    }

}
