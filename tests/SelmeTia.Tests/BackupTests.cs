using System.IO;
using System.Security.Cryptography;
using SelmeTia.Utils;
using Xunit;

namespace SelmeTia.Tests
{
    // The decryption RestoreBackup runs after the download (the round trip through the server is in ServerApiTests).
    public class BackupTests
    {
        [Fact]
        public void DecryptingWithAWrongPasswordFails()
        {
            var encrypted = new MemoryStream();
            // Both keys come from the same number and passwords differing only in the last
            // character. Only the password separates them.
            Encryption.EncryptStream(new MemoryStream(new byte[40000]), encrypted, Backup.GenerateHashedKey("+31612345678", "Geheim123"));
            // Rewound so decryption reads from the start.
            encrypted.Position = 0;

            Assert.ThrowsAny<CryptographicException>(() => Encryption.DecryptStream(encrypted, new MemoryStream(), Backup.GenerateHashedKey("+31612345678", "Geheim124")));
        }
    }
}
