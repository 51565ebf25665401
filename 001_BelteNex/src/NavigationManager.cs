/*
 * Implements INavigation by passing each stack operation to the navigation of the application's
 * current main page. Along the way it tracks a currentModal page, sends a Google Analytics screen
 * view on each push, and shows or removes a loader popup. One lazily created instance is exposed
 * through Instance. AppNavigation is read from Application.Current.MainPage on every call, so once
 * SetHomePage replaces MainPage, all later calls act on the new page's navigation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.GoogleAnalytics;
using Rg.Plugins.Popup.Services;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Data;
using Xamarin.Forms;

namespace BelteNex
{
    public class NavigationManager: INavigation
    {
        TDLoader tdLoader;
        bool isLoaderOn;
        Page currentModal;

        static NavigationManager _instance;

        public NavigationManager()
        {
            tdLoader = new TDLoader();
        }

        /// <summary>
        /// Created on first read and reused after that. The public constructor can still make
        /// separate instances, each with its own loader and flags.
        /// </summary>
        public static NavigationManager Instance
        {

            get
            {
                _instance = _instance ?? new NavigationManager();
                return _instance;

            }
        }

        INavigation AppNavigation
        {

            get
            {

                return Xamarin.Forms.Application.Current.MainPage.Navigation;

            }
        }

        public IReadOnlyList<Page> ModalStack
        {
            get
            {

                return AppNavigation.ModalStack;

            }
        }

        public IReadOnlyList<Page> NavigationStack
        {
            get
            {

                return AppNavigation.NavigationStack;

            }
        }

        public void InsertPageBefore(Page page, Page before)
        {
            AppNavigation.InsertPageBefore(page, before);
        }

        public Task<Page> PopAsync()
        { return PopAsync(false); }

        public Task<Page> PopAsync(bool animated)
        {
            // With an empty stack, the method returns a completed task holding null and never
            // calls the underlying pop.
            if (!(AppNavigation.NavigationStack.Count > 0))
            {
                return Task.FromResult<Page>(null);
            }
            Task<Page> result = AppNavigation.PopAsync(animated);
            // currentModal becomes the first entry of the stack as read right after the pop
            // starts. For a stack [A, B, C], that entry is A.
            var enumer = AppNavigation.NavigationStack.GetEnumerator();
            enumer.MoveNext();
            currentModal = enumer.Current;
            return result;
        }

        public Task<Page> PopModalAsync()
        { return PopModalAsync(false); }

        public Task<Page> PopModalAsync(bool animated)
        {

            Task<Page> result = AppNavigation.PopModalAsync(animated);
            var enumer = AppNavigation.ModalStack.GetEnumerator();
            enumer.MoveNext();
            currentModal = enumer.Current;
            return result;
        }

        public Task PopToRootAsync()
        { return PopToRootAsync(false); }
        public Task PopToRootAsync(bool animated)
        {
            Task result = AppNavigation.PopToRootAsync(animated);
            var enumer = AppNavigation.NavigationStack.GetEnumerator();
            enumer.MoveNext();
            currentModal = enumer.Current;
            return result;
        }

        public async Task PushAsync(Page page)
        { await PushAsync(page, false); }

        public async Task PushAsync(Page page, bool animated)
        {
            if (AppNavigation.NavigationStack.Count > 0)
            {
                var enumer = AppNavigation.NavigationStack.GetEnumerator();
                enumer.MoveNext();
                if (enumer.Current != null && enumer.Current.GetType().Equals(page.GetType()))
                {
                    await Task.FromResult<Page>(null);
                }
            }
            // Each push logs the page's ToString(), which is the type's full name unless the page
            // overrides it.
            GoogleAnalytics.Current.Tracker.SendView(page.ToString());
            await AppNavigation.PushAsync(page, animated);
        }

        public Task PushModalAsync(Page page)
        { return PushModalAsync(page, false); }

        public Task PushModalAsync(Page page, bool animated)
        {
            if (AppNavigation.ModalStack.Count > 0)
            {
                var enumer = AppNavigation.ModalStack.GetEnumerator();
                enumer.MoveNext();

                // If a modal is already showing, a push whose page has the same type as the
                // tracked currentModal is skipped and a completed task is returned. The comparison
                // is against currentModal, not against the enumerated entry.
                if (currentModal.GetType().Equals(page.GetType()))
                {
                    return Task.FromResult<bool>(false);
                }
            }
            // This is recorded before the push so the duplicate check above sees it on the next
            // call.
            currentModal = page;
            GoogleAnalytics.Current.Tracker.SendView(page.ToString());
            return AppNavigation.PushModalAsync(page, animated);
        }

        public void RemovePage(Page page)
        {
            if (AppNavigation.NavigationStack.Count > 0)
                AppNavigation.RemovePage(page);
        }

        [Obsolete("Ignore this message!")]
        public async Task<bool> ShowLoader()
        {

            try
            {

                // A loader that still has a parent while the flag is off is replaced with a new
                // instance, so the pushed popup is never one that is already attached.
                if (tdLoader.Parent != null && !isLoaderOn)
                {
                    tdLoader = new TDLoader();
                }

                if (!isLoaderOn)
                {
                    // The flag is set before the push, so if the push throws it stays true. Later
                    // calls then skip pushing until StopLoader clears it.
                    isLoaderOn = true;
                    await PopupNavigation.PushAsync(tdLoader, true);
                }

                return isLoaderOn;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return isLoaderOn;
            }



        }

        internal async Task SignOutApp(bool popAll=false)
        {
            // The old root is captured first because after the insert, index 0 is the new
            // SignInPage. For example, [Main] becomes [SignIn, Main], and a single pop then leaves
            // [SignIn].
            var rootPage = NavigationStack[0];           
            InsertPageBefore(new SignInPage(), NavigationStack[0]);
            ((App)Application.Current).NextPageName = TDPageNames.SignInPage;

            if (popAll)
            {
                // A MainPage root gets bindMessagingEvents(false) before popping to the root
                // removes it.
                if (rootPage.GetType() == typeof(MainPage))                
                    ((MainPage)rootPage).bindMessagingEvents(false);                

                await PopToRootAsync();
            }
            else
            {
                await PopAsync();
            }
            
        }

        [Obsolete("Ignore this message!")]
        public async Task<bool> StopLoader()
        {

            try
            {

                // tdLoader is assigned in the constructor and is only ever replaced, never nulled,
                // so removal is attempted on every call. The flag is cleared first, which means
                // false is returned even if the removal throws.
                if (isLoaderOn || tdLoader != null)
                {
                    isLoaderOn = false;
                    await PopupNavigation.RemovePageAsync(tdLoader, true);
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);
            }

            return isLoaderOn;

        }

        internal async Task SetHomePage()
        {

            // After this assignment, AppNavigation refers to the new NavigationPage, so the pop
            // below acts on a stack whose root is the new MainPage.
            Application.Current.MainPage = new NavigationPage(new MainPage());
            await AppNavigation.PopToRootAsync();

        }
    }

    class PageState
    {
        public PageState()
        {
        }
    }
}
