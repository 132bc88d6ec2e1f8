using System.IO;
using System.Linq;
using System.Security.Cryptography;
using SelmeTia.Utils;
using Xunit;

namespace SelmeTia.Tests
{
    // The encryption MakeBackup runs before the upload and RestoreBackup after the download (the transfer needs the server).
    public class BackupTests
    {
        private static readonly byte[] Database = Enumerable.Range(0, 40000).Select(i => (byte)(i * 7 % 251)).ToArray();

        private static byte[] Encrypt(byte[] data, byte[] hashedKey)
        {
            var encrypted = new MemoryStream();
            Encryption.EncryptStream(new MemoryStream(data), encrypted, hashedKey);
            return encrypted.ToArray();
        }

        private static byte[] Decrypt(byte[] data, byte[] hashedKey)
        {
            var decrypted = new MemoryStream();
            Encryption.DecryptStream(new MemoryStream(data), decrypted, hashedKey);
            return decrypted.ToArray();
        }

        [Fact]
        public void DecryptingWithThePhoneNumberAndPasswordGivesTheDatabaseBack()
        {
            var encrypted = Encrypt(Database, Backup.GenerateHashedKey("+31612345678", "Geheim123"));

            Assert.NotEqual(Database, encrypted.Take(Database.Length));
            Assert.Equal(Database, Decrypt(encrypted, Backup.GenerateHashedKey("+31612345678", "Geheim123")));
        }

        [Fact]
        public void DecryptingWithAWrongPasswordFails()
        {
            var encrypted = Encrypt(Database, Backup.GenerateHashedKey("+31612345678", "Geheim123"));

            Assert.ThrowsAny<CryptographicException>(() => Decrypt(encrypted, Backup.GenerateHashedKey("+31612345678", "Geheim124")));
        }
    }
}
