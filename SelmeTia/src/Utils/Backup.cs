/*
 * Backs up and restores the user database as an AES-encrypted blob stored through MedApi. The key
 * is a SHA-256 hash of phone number plus password, so the same pair must be given at restore,
 * while RestoreBackup sends the server a separately hashed password, not the key. MakeBackup
 * encrypts into memory and uploads; RestoreBackup downloads into memory and decrypts into a target
 * stream; RestoreOldBackup wraps it to install an older database file after a version check. Phone
 * number and password checks and the Encryption helper sit alongside.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using SelmeTia.Api;
using SelmeTia.Models.UserDB;

using SQLite;

namespace SelmeTia.Utils
{
    public static class Backup
    {
        /// <summary>
        /// Starting capacity of the in-memory buffers; MemoryStream grows past it as needed.
        /// </summary>
        private static int INITIAL_CAPACITY = 16384;
        private const string AllowedPhoneCharacters = "+0123456789";
        //Key is hash value instead of normal password, avoiding having to store clear text password

        public static byte[] GenerateHashedKey(string phoneNumber, string password)
        {
            // Phone number and password are concatenated before hashing, so changing either gives
            // another key; the 32-byte SHA-256 result is the AES key.
            return Encryption.GetHashedKey(phoneNumber + password);
        }

        public static string GenerateHashedPassword(string password)
        {
            // Base64 of the SHA-256 of the password alone, so it differs from the key; 32 bytes
            // give a 44-character string.
            return Convert.ToBase64String(Encryption.GetHashedKey(password));
        }

        public static string GenerateBCryptPassword(string password)
        {
            return CryptSharp.Crypter.Blowfish.Crypt(password, new CryptSharp.CrypterOptions { { CryptSharp.CrypterOption.Rounds, 10 }});
        }

        /// <summary>
        ///     Makes a Backup of the SQlite.db.
        ///     It encrypts the given backup stream and sends it to the server.
        /// </summary>
        public static async Task MakeBackup(Stream backupFileStream, long totalFileSize, byte[] hashedKey, Action<double> percentageDone)
        {
            MemoryStream memoryStream = new MemoryStream(INITIAL_CAPACITY);
            bool isEncrypting = true;
            var progressWrapper = new Action<int>(bytes =>
            {
                Logger.Log("bytes = " + bytes);
                // Example: with totalFileSize 1000 and bytes 400 the percentage is 0.4; with
                // isEncrypting false, 0.4 / 2 + 0.5 reports 0.7. The lower half of the range is
                // for encryption, the upper for the upload.
                double percentage = (bytes * 1.0) / totalFileSize;
                if (percentage < 0) percentage = 0; if (percentage > 1) percentage = 1;
                percentageDone?.Invoke(percentage / 2 + (isEncrypting ? 0 : 0.5));
            });
            ProgressStream progressStream = new ProgressStream(memoryStream, progressWrapper, progressWrapper);

            // EncryptStream leaves memoryStream open, which is why it can still be rewound and
            // read below.
            Encryption.EncryptStream(backupFileStream, memoryStream, hashedKey);
            memoryStream.Position = 0;
            var data = memoryStream.ToArray();
            Logger.Log(Encoding.UTF8.GetString(data, 0, data.Length)); //use this to print Backup and check the content
            memoryStream.Position = 0;

            isEncrypting = false;

            // The upload reads the encrypted bytes from memoryStream through progressStream, so
            // Position must be 0 here.
            StreamContent backupDataContent = new StreamContent(progressStream);
            await MedApi.Instance().PutBackup(backupDataContent);
            percentageDone(1);

            // The event fires only when backup goes from disabled to enabled, so repeated backups
            // do not raise it again.
            if (!LocalDefaults.Instance.BackupEnabled) SelmeTiaEvent.DidSetupBackup();
            LocalDefaults.Instance.BackupEnabled = true;
            LocalDefaults.Instance.Save(false);
        }

        public static async Task RestoreBackup(Stream backupTargetFileStream, string phoneNumber, string password, string oneTimePassword, Action<double> percentageDone)
        {
            BackupInformationOTP backupInformation = new BackupInformationOTP
            {
                PhoneNumber = phoneNumber,
                Password = password,
                OneTimePassword = oneTimePassword
            };
            // Without a one-time password the request carries no phone number or password either,
            // so GetBackup gets three nulls; the decryption key below still uses the phoneNumber
            // and password arguments.
            if (oneTimePassword == null)
            {
                backupInformation.PhoneNumber = null;
                backupInformation.Password = null;
            }

            var backupData = await MedApi.Instance().GetBackup(backupInformation.OneTimePassword, backupInformation.Password != null ? GenerateHashedPassword(backupInformation.Password) : null, backupInformation.PhoneNumber);
            MemoryStream memoryStream = new MemoryStream(INITIAL_CAPACITY);
            bool isDecrypting = false;
            var progressWrapper = new Action<int>(bytes =>
            {
                // Without a Content-Length header the fixed 500000 is used as the total; the
                // result is clamped to 0..1.
                double percentage = bytes * 1.0 / (backupData.Headers.ContentLength ?? 500000);
                if (percentage < 0) percentage = 0; if (percentage > 1) percentage = 1;
                percentageDone.Invoke(percentage / 2 + (isDecrypting ? 0.5 : 0));
            });
            ProgressStream contentWrapper = new ProgressStream(memoryStream, progressWrapper, progressWrapper);
            
            // The whole download is buffered in memory before decryption starts.
            await backupData.CopyToAsync(contentWrapper);
            memoryStream.Position = 0;

            isDecrypting = true;
            // Built from the original arguments, matching the key GenerateHashedKey gives for
            // MakeBackup.
            byte[] hashedKey = GenerateHashedKey(phoneNumber, password);
            Encryption.DecryptStream(contentWrapper, backupTargetFileStream, hashedKey);
            progressWrapper(1);
        }

        public static async Task RestoreOldBackup(Action<double> percentageDone, string phoneNumber, string password, string userPathTemp, string userPath)
        {
            // A leftover temp file is deleted so the download starts from an empty file.
            if (File.Exists(userPathTemp)) File.Delete(userPathTemp);
            FileInfo fileInfo = new FileInfo(userPathTemp);
            var stream = fileInfo.Create();
            try
            {
                // "empty" is non-null, so phone number and password stay in the request; finally
                // closes the stream even if download or decryption throws.
                await RestoreBackup(stream, phoneNumber, password, "empty", percentageDone);
            }
            finally
            {
                stream.Close();
            }

            //Checks whether the downloaded database is lower than the final supported version
            SQLiteConnection connectionTempUserDb = new SQLiteConnection(userPathTemp);
            // CreateTable makes sure the LocalDefaults table exists before reading; First throws
            // if it holds no row.
            connectionTempUserDb.CreateTable<LocalDefaults>();
            LocalDefaults localDefaultsTemp = connectionTempUserDb.Table<LocalDefaults>().First();
            int dbVersion = localDefaultsTemp.DataBaseVersion;
            // Any version other than 0 and not above 4 passes: 3 is accepted, 5 or 0 throws, and
            // userPath is left untouched.
            if (dbVersion > 4 || dbVersion == 0)
            {
                throw new DatabaseVersionNotSupportedException();
            }
            // The restored copy starts with backup disabled and without any table migration rows
            // from the backup.
            localDefaultsTemp.BackupEnabled = false;
            connectionTempUserDb.Update(localDefaultsTemp);
            connectionTempUserDb.CreateTable<Database.CloudSyncMigration.AzureMigration.TableMigration>();
            connectionTempUserDb.Table<Database.CloudSyncMigration.AzureMigration.TableMigration>().Delete(t => true);
            
            connectionTempUserDb.Close();

            // The temp file replaces userPath only after the checks and edits have succeeded.
            if (File.Exists(userPath)) File.Delete(userPath);
            File.Move(userPathTemp, userPath);
        }

        public static void CleanDBAfterRestore()
        {
            // MakeBackup sets this back to true on the next backup.
            LocalDefaults.Instance.BackupEnabled = false;
            LocalDefaults.Instance.Save(false);
            //Deleted photos and images ourselves since the ids of the os are different after reinstalling the app
            foreach (var t in TimeLineEntryMedia.GetAll())
                t.Delete();
            // Each product is loaded with its children and saved with an empty photo list before
            // all ProductPhoto rows are deleted below.
            foreach (var t in UserProduct.GetAll())
            {
                t.LoadChildren();
                t.ProductPhotos = new System.Collections.Generic.List<ProductPhoto>();
                t.Save();
            }
            foreach (var t in ProductPhoto.GetAll())
                t.Delete();
        }

        /// <summary>
        ///     Insures the given <paramref name="phoneNumber" /> is a valid phone number.
        ///     Takes out all non-allowed chars.
        ///     Replaces a leading 00 with +.
        ///     Replaces a single leading 0 with +31.
        ///     Checks if the result has the correct regex format.
        /// </summary>
        /// <returns>
        ///     true or false if the
        ///     <paramref name="phoneNumber"></paramref>
        ///     is valid
        /// </returns>
        public static bool IsValidPhonenumber(string phoneNumber, out string internationalPhoneNumber)
        {
            // Null input is treated as empty, giving an empty out value and false.
            var chars = phoneNumber?.ToCharArray() ?? new char[0];
            var builder = new StringBuilder();
            var allowedChars = AllowedPhoneCharacters.ToCharArray().ToList();
            foreach (var @char in chars)
            {
                if (allowedChars.Contains(@char))
                    builder.Append(@char);
            }

            // Example: "(06) 12-34" keeps "061234", the single leading 0 turns it into "+3161234",
            // and the pattern needs a plus and at least six digits, so the result is true.
            internationalPhoneNumber = builder.ToString();

            // "00" is checked first, so "0031..." becomes "+31..." rather than "+31031...".
            if (internationalPhoneNumber.StartsWith("00"))
            {
                internationalPhoneNumber = "+" + internationalPhoneNumber.Substring(2);
            }
            else if (internationalPhoneNumber.StartsWith("0"))
            {
                internationalPhoneNumber = "+31" + internationalPhoneNumber.Substring(1);
            }

            // The pattern is anchored only at the start, and a plus sign is kept wherever it
            // appears in the input.
            return Regex.Match(internationalPhoneNumber, @"^\+[0-9]{6,}").Success;
        }

        /// <summary>
        /// Needs at least eight characters with an upper-case letter, a lower-case letter and a
        /// digit: "Abcdefg1" passes, "abcdefg1" fails. Other characters are allowed but count
        /// toward none of these.
        /// </summary>
        [Obsolete("Requirements of old (pre-azure) backup")]
        public static bool IsValidPassword(string password)
        {
            if (password == null) return false;
            if (password.Length < 8) return false;
            bool foundUpper = false, foundLower = false, foundDigit = false;
            foreach (char c in password)
            {
                if (char.IsUpper(c)) foundUpper = true;
                else if (char.IsLower(c)) foundLower = true;
                else if (char.IsDigit(c)) foundDigit = true;
            }

            return foundUpper && foundLower && foundDigit;
        }
    }

    public class Encryption
    {
        public Encryption()
        {
        }

        static int BUFFER_SIZE = 16384;

        /// <summary>
        /// AES in CBC mode with PKCS7 padding, opened once and shared by EncryptStream and
        /// DecryptStream.
        /// </summary>
        static PCLCrypto.ISymmetricKeyAlgorithmProvider algo = PCLCrypto.WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(
            PCLCrypto.SymmetricAlgorithmName.Aes, PCLCrypto.SymmetricAlgorithmMode.Cbc, PCLCrypto.SymmetricAlgorithmPadding.PKCS7);
        static PCLCrypto.IHashAlgorithmProvider hash = PCLCrypto.WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(PCLCrypto.HashAlgorithm.Sha256);
        static PCLCrypto.IMacAlgorithmProvider hmacsha1mac =
            PCLCrypto.WinRTCrypto.MacAlgorithmProvider.OpenAlgorithm(PCLCrypto.MacAlgorithm.HmacSha1);

        /// <summary>
        /// Key and input are UTF-8 encoded, and the local hash shadows the static SHA-256 field.
        /// The 20-byte HMAC-SHA1 result comes back as a 28-character Base64 string.
        /// </summary>
        public static string GetSignedHmacHashedSha1(string input, string key)
        {
            var keyBytes = Encoding.UTF8.GetBytes(key);
            var inputBytes = Encoding.UTF8.GetBytes(input);
            var hash = hmacsha1mac.CreateHash(keyBytes);
            hash.Append(inputBytes);

            var rawhmac = hash.GetValueAndReset();

            return PCLCrypto.WinRTCrypto.CryptographicBuffer.EncodeToBase64String(rawhmac);
        }

        public static byte[] GetHashedKey(string passphrase)
        {
            // UnicodeEncoding is UTF-16 little-endian, so the hash differs from one over the UTF-8
            // bytes of the same text.
            UnicodeEncoding encoding = new UnicodeEncoding();
            return hash.HashData(encoding.GetBytes(passphrase));
        }

        public static void EncryptStream(Stream inStream, Stream outStream, byte[] hashedKey)
        {
            // inStream is read from its current position in 16384-byte chunks and written through
            // a write-mode CryptoStream into outStream.
            PCLCrypto.ICryptographicKey key = algo.CreateSymmetricKey(hashedKey);
            PCLCrypto.ICryptoTransform enc = PCLCrypto.WinRTCrypto.CryptographicEngine.CreateEncryptor(key);
            byte[] input = new byte[BUFFER_SIZE];
            int rreadLength;
            PCLCrypto.CryptoStream encrypt = new PCLCrypto.CryptoStream(outStream, enc, PCLCrypto.CryptoStreamMode.Write);
            while ((rreadLength = inStream.Read(input, 0, input.Length)) > 0)
            {
                encrypt.Write(input, 0, rreadLength);
            }
            // FlushFinalBlock writes the last padded block; the CryptoStream is not disposed, so
            // outStream stays open for the caller.
            encrypt.FlushFinalBlock();
        }

        public static void DecryptStream(Stream inStream, Stream outStream, byte[] hashedKey)
        {
            PCLCrypto.ICryptographicKey key = algo.CreateSymmetricKey(hashedKey);
            // Same loop as EncryptStream with a decryptor; callers must rewind inStream first,
            // since reading starts at its current position.
            PCLCrypto.ICryptoTransform enc = PCLCrypto.WinRTCrypto.CryptographicEngine.CreateDecryptor(key);
            byte[] input = new byte[BUFFER_SIZE];
            int rreadLength;
            PCLCrypto.CryptoStream encrypt = new PCLCrypto.CryptoStream(outStream, enc, PCLCrypto.CryptoStreamMode.Write);
            while ((rreadLength = inStream.Read(input, 0, input.Length)) > 0)
            {
                encrypt.Write(input, 0, rreadLength);
            }
            encrypt.FlushFinalBlock();
        }
    }
}
