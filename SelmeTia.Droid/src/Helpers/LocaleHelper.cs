/*
 * Lazily creates one shared LocaleHelper through a double-checked lock; its CheckLocaleCountry
 * method takes an Activity and performs no work.
 */
using Android.App;

namespace SelmeTia.Droid.Helpers
{
    public class LocaleHelper
    {
        private static LocaleHelper _lh;
        private static readonly object SyncObj = new object();

        public static LocaleHelper GetInstance
        {
            get
            {
                // The inner null test under the lock stops a thread that waited on the lock from
                // replacing an instance another thread just created.
                if (_lh == null)
                {
                    lock (SyncObj)
                    {
                        if (_lh == null)
                        {
                            _lh = CreateLocaleHelper();
                        }
                    }
                }

                return _lh;
            }
        }

        private LocaleHelper()
        {
        }

        private static LocaleHelper CreateLocaleHelper()
        {
            return new LocaleHelper();
        }

        public void CheckLocaleCountry(Activity context)
        {
        }
    }
}
