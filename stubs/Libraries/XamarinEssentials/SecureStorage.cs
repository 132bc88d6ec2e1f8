// Stands in for Xamarin.Essentials' SecureStorage (the Xamarin.Essentials package). On a phone it encrypts each value
// with a key that the Android keystore keeps; this machine has no keystore, so the key is a file of its own in the
// app's data folder and the values are kept AES-GCM encrypted in another, apart from the app's preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly object StorageLock = new object();

        private static string Folder => Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "securestorage")).FullName;

        private static string ValuesPath => Path.Combine(Folder, "values.json");

        public static Task<string> GetAsync(string key)
        {
            lock (StorageLock)
            {
                return Task.FromResult(Values().TryGetValue(key, out var value) ? Decrypt(Convert.FromBase64String(value)) : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            lock (StorageLock)
            {
                var values = Values();
                values[key] = Convert.ToBase64String(Encrypt(value));
                File.WriteAllText(ValuesPath, JsonSerializer.Serialize(values));
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (StorageLock)
            {
                var values = Values();
                var removed = values.Remove(key);
                File.WriteAllText(ValuesPath, JsonSerializer.Serialize(values));
                return removed;
            }
        }

        private static Dictionary<string, string> Values()
        {
            var path = ValuesPath;
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        private static byte[] Key()
        {
            var path = Path.Combine(Folder, "key");
            if (!File.Exists(path))
                File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(32));
            return File.ReadAllBytes(path);
        }

        // nonce (12 bytes), tag (16 bytes), then the encrypted text
        private static byte[] Encrypt(string value)
        {
            var plain = Encoding.UTF8.GetBytes(value);
            var sealedValue = new byte[28 + plain.Length];
            RandomNumberGenerator.Fill(sealedValue.AsSpan(0, 12));
            using (var aes = new AesGcm(Key(), 16))
            {
                aes.Encrypt(sealedValue.AsSpan(0, 12), plain, sealedValue.AsSpan(28), sealedValue.AsSpan(12, 16));
            }
            return sealedValue;
        }

        private static string Decrypt(byte[] sealedValue)
        {
            var plain = new byte[sealedValue.Length - 28];
            using (var aes = new AesGcm(Key(), 16))
            {
                aes.Decrypt(sealedValue.AsSpan(0, 12), sealedValue.AsSpan(28), sealedValue.AsSpan(12, 16), plain);
            }
            return Encoding.UTF8.GetString(plain);
        }
    }
}
