/*
 * Keeps the Activity handed to its constructor in a private field, and declares no other members
 * of its own.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using SelmeTia.Util;
using Newtonsoft.Json;
using File = Java.IO.File;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.helpers
{
    public class MedicalFileExporterDroid : MedicalFileExporter
    {
        private Activity Activity;

        public MedicalFileExporterDroid(Activity activity)
        {
            Activity = activity;
        }
    }
}
