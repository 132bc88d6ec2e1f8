using Android.Content;
using SelmeTia.State.Account;

namespace SelmeTia.Droid.Components.Generic
{
    /// <summary>
    /// Keeps the guid of the last account on the phone (preferences "MyApp"), so the core opens that account's databases.
    /// </summary>
    public class AccountStateHelper : IAccountStateHelper
    {
        private const string KeyLastUserGuid = "LastUserGuid";

        private readonly Context _context;

        public AccountStateHelper(Context context)
        {
            _context = context;
        }

        private ISharedPreferences Preferences => _context.GetSharedPreferences("MyApp", FileCreationMode.Private);

        public string LastUserGuid
        {
            // Returns null until a guid has been stored.
            get => Preferences.GetString(KeyLastUserGuid, null);
            // Commit writes synchronously, so the guid is on disk before the setter returns.
            set => Preferences.Edit().PutString(KeyLastUserGuid, value).Commit();
        }
    }
}
