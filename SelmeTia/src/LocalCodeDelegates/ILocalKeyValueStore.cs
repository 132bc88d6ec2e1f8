namespace SelmeTia.LocalCodeDelegates
{
    /// <summary>
    /// Implemented by the platform: values kept on the device only (not in a user database).
    /// </summary>
    public interface ILocalKeyValueStore
    {
        void SetString(string key, string value);

        string GetString(string key);

        void SetBool(string key, bool value);

        /// <summary>
        /// Null when the key was never set, as opposed to a stored false.
        /// </summary>
        bool? GetBool(string key);

        void RemoveKey(string key);
    }
}
