/*
 * Keeps a NewOrderViewModel inside an Android architecture ViewModel so the order state outlives
 * recreation of the activity, and builds that holder from the launching Intent's extras. The
 * factory reads the order type and the optional history order id when the provider first asks for
 * an instance. After that, the activity and its fragments receive the same holder. Load runs the
 * view model's Reload at most once per holder.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Arch.Lifecycle;
using Android.Content;
using Java.Lang;
using SelmeTia.ViewModels;
using static Android.Arch.Lifecycle.ViewModelProvider;

namespace SelmeTia.Droid.Components.Pharmacy.Order
{
    public class NewOrderViewModelContainer : Android.Arch.Lifecycle.ViewModel
    {
        public NewOrderViewModel ViewModel;

        /// <summary>
        /// Becomes true only after Reload finishes without throwing; if it throws, the flag stays
        /// false and the next Load call tries again.
        /// </summary>
        public bool IsLoaded = false;

        public NewOrderViewModelContainer(ViewModelOrderType orderType, int? previousOrderId)
        {
            ViewModel = new NewOrderViewModel(orderType, previousOrderId);
        }

        public async Task Load()
        {
            if (IsLoaded == false)
            {
                await ViewModel.Reload();
                IsLoaded = true;
            }
        }
    }

    public class NewOrderViewModelFactory : Java.Lang.Object, IFactory
    {
        private Intent _intent;
        
        public NewOrderViewModelFactory(Intent intent)
        {
           _intent = intent;
        }

        public Java.Lang.Object Create(Class modelClass)
        {
            // Matches when the requested class is this container or one of its supertypes; any
            // other class throws.
            if (modelClass.IsAssignableFrom(Class.FromType((typeof(NewOrderViewModelContainer)))))
            {
                int? orderHistoryId = null;
                var type = ViewModelOrderType.Email;
                if (_intent.Extras != null)
                {
                    if (_intent.GetBooleanExtra("fromOldOrder", false))
                    {
                        orderHistoryId = _intent.GetIntExtra("historyOrderId", 0);
                    }

                    // SelmeTia takes priority over EzOrg, and Email is the fallback. has_email is
                    // never read here.
                    if (_intent.GetBooleanExtra("has_selmetia", false))
                    {
                        type = ViewModelOrderType.SelmeTia;
                    }
                    else if (_intent.GetBooleanExtra("has_ezorg", false))
                    {
                        type = ViewModelOrderType.EzOrg;
                    }
                    else
                    {
                        type = ViewModelOrderType.Email;
                    }
                }

                return new NewOrderViewModelContainer(type, orderHistoryId);
            }
        
            throw new IllegalArgumentException("Unknown ViewModel class");
        }
    }
}
