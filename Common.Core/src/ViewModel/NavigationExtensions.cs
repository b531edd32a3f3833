/*
 * Wraps Xamarin.Forms navigation calls so they run on the main thread. Pushes share one static
 * flag across every INavigation: while it is set, new push requests are dropped, not queued, and
 * after a push starts the flag clears 500 ms later. Pops do not check the flag. After a page is
 * popped or removed, it is unsubscribed from messages if it implements ISubscriber. LockNavigation
 * and UnLockNavigation set and clear the same flag by hand.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Tools;
using Xamarin.Forms;
using INavigation = Xamarin.Forms.INavigation;

namespace Common.Core.ViewModel
{
    public static class NavigationExtensions
    {
        private static bool _isPageOpening;

        public static void SmartPush(this INavigation navigation, Page page, bool animated = true)
        {
            // The Task from PushAsync is discarded by the Action, so the 500 ms unblock timer
            // starts once the push begins, not when it finishes.
            navigate(navigation, () => navigation.PushAsync(page, animated));
        }

        public static void SmartPushWithPageBefore(this INavigation navigation, Page page, Page pageBefore, bool animated = true)
        {
			// pageBefore is pushed and shown, then page is inserted beneath it, so going back from
			// pageBefore leads to page. The insert waits for the push inside this async lambda.
			navigate(navigation, async () =>
			{
                await navigation.PushAsync(pageBefore, animated);
			    navigation.InsertPageBefore(page, pageBefore);
			});
        }

        public static void SmartPushModal(this INavigation navigation, Page page, bool animated = true)
        {
            navigate(navigation, () => navigation.PushModalAsync(page, animated));
        }

        public static void SmartPop(this INavigation navigation, bool animated = true)
        {
            pop(() => navigation.PopAsync(animated));
        }

        public static void SmartPopModal(this INavigation navigation, bool animated = true)
        {
            pop(() => navigation.PopModalAsync(animated));
        }

        public static void SmartRemovePage(this INavigation navigation, Page page)
        {
            pop(() =>
            {
                navigation.RemovePage(page);
                return Task.FromResult(page);
            });
        }

        public static void SmartPopToRoot(this INavigation navigation)
        {
            // Skip(1) spares the root page. Pages above it are unsubscribed before PopToRootAsync,
            // which is neither awaited nor guarded by the flag.
            var stack = navigation.NavigationStack.Skip(1);
            foreach (var vm in stack.OfType<ISubscriber>())
                vm.UnsubscribeFromMessages();

            navigation.PopToRootAsync();
        }

        private static void navigate(INavigation navigation, Action navigationMethod)
        {
            // A push is dropped while another is within its 500 ms window or while the stack is
            // empty; the flag is set before dispatch, so a second call made before the action runs
            // is also dropped.
            if (_isPageOpening || !navigation.NavigationStack.Any())
                return;

            _isPageOpening = true;

            Device.BeginInvokeOnMainThread(() =>
            {
                // navigate
                navigationMethod();

                // unblock navigation
                unblock(500);
            });
        }

        private static void pop(Func<Task<Page>> popMethod)
        {
            // Any exception from the pop is caught and discarded, and in that case no page is
            // unsubscribed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var page = await popMethod();
                    var sub = page as ISubscriber;
                    if (sub != null)
                        sub.UnsubscribeFromMessages();
                }
				catch (Exception)
				{
				}
            });
        }

        /// <summary>
        /// With a delay of 0, Task.Delay returns a completed task, so the flag clears before
        /// UnLockNavigation returns.
        /// </summary>
        private static async void unblock(int delay)
        {
            await Task.Delay(delay);
            _isPageOpening = false;
        }

        #region public methods

        /// <summary>
        /// The flag is global, so the navigation argument does not scope the lock. Pushes stay
        /// dropped until UnLockNavigation or the timer of a push already under way clears it.
        /// </summary>
        public static void LockNavigation(this INavigation navigation)
        {
            _isPageOpening = true;
        }

        public static void UnLockNavigation(this INavigation navigation, int delay = 0)
        {
            unblock(delay);
        }

        #endregion
    }
}
