/*
 * Holds static delegate slots that other code assigns to supply remote configuration strings,
 * booleans and a username; each slot stays null until it is set.
 */
namespace SelmeTia.LocalCodeDelegates.Firebase
{
    public class SharedFirebaseConfigDelegate
    {
        public delegate string SharedConfigByString(string key);
        public static SharedConfigByString ConfigByString;

        public delegate bool SharedConfigByBool(string key);
        public static SharedConfigByBool ConfigByBool;

        public delegate string ConfigUsername();
        public static ConfigUsername GetConfigUsername;

    }
}
