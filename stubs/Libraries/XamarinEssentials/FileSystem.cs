// Stands in for Xamarin.Essentials' FileSystem (the Xamarin.Essentials package): the app's data folder is a
// folder "SelmeTia" in this user's local application data.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelmeTia")).FullName;
    }
}
