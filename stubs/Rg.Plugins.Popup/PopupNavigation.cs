// Stand-in for Rg.Plugins.Popup's PopupNavigation (package Rg.Plugins.Popup): one stack of
// popups shown above the current page, reachable through static methods and through Instance.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public class PopupNavigation : IPopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();

        // The phone stand-in reads this to show the popups (top one last) and route taps to them.
        public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

        public static Task PushAsync(PopupPage page, bool animate = true) => Instance.PushAsync(page, animate);
        public static Task PopAsync(bool animate = true) => Instance.PopAsync(animate);
        public static Task PopAllAsync(bool animate = true) => Instance.PopAllAsync(animate);
        public static Task RemovePageAsync(PopupPage page, bool animate = true) => Instance.RemovePageAsync(page, animate);

        // Called by the phone stand-in on the back button: true when a popup took it. A popup
        // whose OnBackButtonPressed returns false is closed.
        public static bool SendBackButtonPressed()
        {
            var list = Instance.PopupStack;
            if (list.Count == 0)
                return false;
            var top = list[list.Count - 1];
            if (!top.SendBackButtonPressed())
                Instance.RemovePageAsync(top);
            return true;
        }

        Task IPopupNavigation.PushAsync(PopupPage page, bool animate)
        {
            return OnMainThread(() =>
            {
                if (page == null)
                    throw new ArgumentNullException(nameof(page));
                if (stack.Contains(page))
                    return;
                stack.Add(page);
                // Parented to the application so bindings and resources resolve as on a page.
                page.Parent = Application.Current;
                page.SendAppearing();
            });
        }

        Task IPopupNavigation.PopAsync(bool animate)
        {
            return OnMainThread(() =>
            {
                if (stack.Count > 0)
                    Remove(stack[stack.Count - 1]);
            });
        }

        Task IPopupNavigation.PopAllAsync(bool animate)
        {
            return OnMainThread(() =>
            {
                while (stack.Count > 0)
                    Remove(stack[stack.Count - 1]);
            });
        }

        // A page that is not on the stack (never pushed, or already closed) is left alone.
        Task IPopupNavigation.RemovePageAsync(PopupPage page, bool animate)
        {
            return OnMainThread(() =>
            {
                if (page != null && stack.Contains(page))
                    Remove(page);
            });
        }

        void Remove(PopupPage page)
        {
            stack.Remove(page);
            page.SendDisappearing();
            page.Parent = null;
        }

        static Task OnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
                return Device.InvokeOnMainThreadAsync(action);
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }
    }
}
