using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace SelmeTia.Tests
{
    // Tests that drive the app through the device run one at a time, after the others: the device points HOME at its
    // data folder, and the app's main thread is one per phone.
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection
    {
    }

    // After a phone test its phones are switched off: the app would otherwise go on working in HOME, which the next
    // test's phone points at its own data folder.
    public sealed class SwitchOffPhonesAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void After(MethodInfo methodUnderTest)
        {
            PhoneSession.SwitchOffAll();
        }
    }

    // One start of the app on the device (stubs/Device) in this test process, as a user starts it on a phone: the app,
    // the core and the Android stand-in are loaded afresh in a load context of their own (their statics are a new
    // process's), on a data folder that a later start may take over.
    public sealed class PhoneSession
    {
        private static readonly string BinFolder = AppContext.BaseDirectory;
        /// <summary>
        /// Every session not yet switched off, so SwitchOffPhones can stop them after each test.
        /// </summary>
        private static readonly System.Collections.Generic.List<PhoneSession> Started = new System.Collections.Generic.List<PhoneSession>();
        private readonly object _phone;
        private readonly MethodInfo _do;

        public string DataFolder { get; }

        // What the device printed last: the screen after the start or after the last command.
        public string Screen { get; private set; }

        public PhoneSession(string dataFolder = null)
        {
            // null: a new temporary folder for a first start. A folder given by the caller
            // restarts the app on data already there.
            DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "selmetia-phone-" + Guid.NewGuid().ToString("N"));
            // A new load context for each session, so the app's statics start empty, as in a new
            // process.
            var device = new PhoneLoadContext().LoadFromAssemblyPath(Path.Combine(BinFolder, "SelmeTia.Device.dll"));
            var type = device.GetType("SelmeTia.Device.Phone", true);
            _phone = Activator.CreateInstance(type);
            type.GetMethod("Start", new[] { typeof(string) }).Invoke(_phone, new object[] { DataFolder });
            // Added only after Start returned, so a failed start leaves nothing to stop.
            Started.Add(this);
            _do = type.GetMethod("Do");
            Screen = (string)type.GetMethod("Screen").Invoke(_phone, null);
        }

        public static void SwitchOffAll()
        {
            // A copy, because SwitchOff removes the session from Started while the loop runs.
            foreach (var phone in Started.ToArray())
            {
                phone.SwitchOff();
            }
        }

        private void SwitchOff()
        {
            _phone.GetType().GetMethod("Stop").Invoke(_phone, null);
            Started.Remove(this);
        }

        public string Do(string command)
        {
            Screen = (string)_do.Invoke(_phone, new object[] { command });
            return Screen;
        }

        // A new user's first start, as far as the main screen: through getting started (accept the conditions, skip the
        // account, set up the alarms).
        public string PassGettingStarted()
        {
            WaitFor("getStartedButton");
            // btn_agree twice: once for the conditions and once for the alarms, with btn_skip for
            // the account between them.
            foreach (var tap in new[] { "getStartedButton", "cb_policy", "btn_agree", "btn_skip", "btn_agree" })
            {
                Do("tap " + tap);
            }
            return WaitFor("navView BottomNavigationView");
        }

        // A new user on a new data folder whose developer options (the More menu: "Versie" tapped 16 times, then
        // "Server wisselen") point MedApi at the server stand-in, started again as the app then asks; the sync tables'
        // address is the stand-in's too, and so is the phone's network: its hosts file names google.com, which the
        // app looks up to see whether it is online.
        public static PhoneSession PointedAt(ServerStandIn server)
        {
            Environment.SetEnvironmentVariable("SELMETIA_SYNC_URL", server.BaseUrl);
            var phone = new PhoneSession();
            phone.PassGettingStarted();
            phone.Do("menu action_more");
            for (int i = 0; i < 16; i++)
            {
                phone.Do("tap \"Versie\"");
            }
            phone.Do("tap \"Ja\"");
            phone.Do("tap \"Server wisselen\"");
            phone.Do("type devOpOnlineApi " + server.Host);
            phone.Do("type devOpOnlineId " + ServerStandIn.ClientId);
            phone.Do("type devOpOnlieSecret " + ServerStandIn.ClientSecret);
            Assert.Contains("\"kill it\"", phone.Do("tap \"OK\""));
            // Written before the restart, so the next start on this folder finds it.
            File.WriteAllText(Path.Combine(phone.DataFolder, "hosts"), "127.0.0.1 google.com\n");
            // the app asked to be killed: this start ends before the next one on its folder
            phone.SwitchOff();
            // Same data folder: the developer options just saved carry over into this start.
            var again = new PhoneSession(phone.DataFolder);
            // the feed's cards show once the databases are connected
            again.WaitFor("\"Welkom bij SelmeTia\"");
            return again;
        }

        // Shows the screen again until it holds the text (what the app does after the device saw it idle); at most a minute.
        public string WaitFor(string text)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Stops as soon as the text shows or after 60 s. Either way it returns the last
            // screen, so the caller's Assert shows what was there.
            while (!Screen.Contains(text) && watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                System.Threading.Thread.Sleep(100);
                Do("screen");
            }
            return Screen;
        }

        private sealed class PhoneLoadContext : AssemblyLoadContext
        {
            public PhoneLoadContext() : base("phone")
            {
            }

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(BinFolder, name.Name + ".dll");
                // Only assemblies found in the bin folder are loaded into this context. Returning
                // null lets the default context resolve the rest, such as the framework.
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
