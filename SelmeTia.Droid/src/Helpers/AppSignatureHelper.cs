using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Content.PM;
using Android.Util;
using Java.Security;

namespace SelmeTia.Droid.Helpers
{
	/// <summary>
	/// This is a helper class to generate your message hash to be included in your SMS by SMS Retriever API.
	/// You can use this helper or you can generate the hash by yourself. But please remember if you are going to
	/// change this class in any way please take extra care to the new changes as even a new line or space can break
	/// the hash generation.
	/// </summary>
	public class AppSignatureHelper : ContextWrapper
    {
		public const string TAG = "AppSignatureHelper";

		/// <summary>
		/// The digest input is the package name, one space, then the signature as a char string.
		/// Any change to that format changes every hash.
		/// </summary>
		private const string HASH_TYPE = "SHA-256";
		public const int NUM_HASHED_BYTES = 9;
		public const int NUM_BASE64_CHAR = 11;

		public AppSignatureHelper(Context context) : base(context)
		{

		}

		/// <summary>
		/// Get all the app signatures for the current package
		/// </summary>
		/// <returns></returns>
		public List<string> GetAppSignatures()
		{
			var appCodes = new List<string>();

			try
			{
				// If the package is not found, an empty list is returned. Signatures whose hash
				// failed are skipped.
				var signatures = PackageManager.GetPackageInfo(PackageName, PackageInfoFlags.Signatures).Signatures;
				foreach (var signature in signatures)
				{
					var hash = Hash(PackageName, signature.ToCharsString());
					if (hash != null)
					{
						appCodes.Add(hash);
						Log.Debug(TAG, hash);
					}
				}
			}
			catch (PackageManager.NameNotFoundException e)
			{
				Log.Error(TAG, "Unable to find package to obtain hash.", e);
			}

			return appCodes;
		}

		private static string Hash(string packageName, string signature)
		{
			var appInfo = packageName + " " + signature;
			try
			{
				var messageDigest = MessageDigest.GetInstance(HASH_TYPE);
				messageDigest.Update(Encoding.UTF8.GetBytes(appInfo));
				var hashSignature = messageDigest.Digest();

				// truncated into NUM_HASHED_BYTES
				hashSignature = Java.Util.Arrays.CopyOfRange(hashSignature, 0, NUM_HASHED_BYTES);
				// encode into Base64
				var base64Hash = Base64.EncodeToString(hashSignature, Base64Flags.NoPadding | Base64Flags.NoWrap);
                // Nine bytes are 72 bits, which is exactly 12 unpadded Base64 characters. Only the
                // first 11 are kept.
                base64Hash = base64Hash.Substring(0, NUM_BASE64_CHAR);

                Log.Debug(TAG, $"pkg: {packageName} -- hash: {base64Hash}");
				return base64Hash;
			}
			catch (Java.Security.NoSuchAlgorithmException e)
			{
				Log.Error(TAG, "hash:NoSuchAlgorithm", e);
			}

			return null;
		}
    }
}
