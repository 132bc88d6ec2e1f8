/*
 * Copies the bytes behind an Android content Uri into a local file through Java NIO channels. It
 * also writes a string to a path, logging any IOException instead of throwing it.
 */
using System;
using Android.App;
using Android.Net;
using Java.IO;
using Java.Nio.Channels;

namespace SelmeTia.Droid.Helpers
{
	public class FileHelper
	{
		public static void CopyFile(Activity activity, Android.Net.Uri src, File destFile)
		{
			if (!destFile.Exists())
			{
				destFile.CreateNewFile();
			}

			FileChannel source = null;
			FileChannel destination = null;

			try
			{
				source = new FileInputStream(activity.ContentResolver.OpenFileDescriptor(src, "r").FileDescriptor).Channel;
				destination = new FileOutputStream(destFile).Channel;
				// A single TransferFrom call copies source.Size() bytes to the destination,
				// starting at position 0.
				destination.TransferFrom(source, 0, source.Size());
			}
			finally
			{
				// Both channels are null-checked because opening either one may throw before it is
				// assigned.
				source?.Close();
				destination?.Close();
			}
		}

		public static void WriteToFile(string path, string data)
		{
			try
			{
				OutputStreamWriter osw = new OutputStreamWriter(System.IO.File.Create(path));
				osw.Write(data);
				osw.Close();
			}
			catch (IOException e)
			{
				Logger.Log("File write failed: " + e);
			}
		}
	}
}
