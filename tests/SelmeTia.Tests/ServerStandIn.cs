using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeTia.Tests
{
    // Starts the server stand-in (stubs/Server) as a process on a free loopback port with a temporary data
    // folder, makes this test process trust its certificate (SSL_CERT_FILE) and stops it again on Dispose.
    public sealed class ServerStandIn : IDisposable
    {
        public const string ClientId = "selmetia-tests";
        public const string ClientSecret = "selmetia-tests-secret";

        private readonly Process _process;
        private readonly List<string> _output = new List<string>();
        /// <summary>
        /// Whole matched lines already returned, so TakeCode never hands out the same code twice.
        /// </summary>
        private readonly HashSet<string> _codesTaken = new HashSet<string>();

        // "127.0.0.1:PORT/": the host as the app's custom-API setting (LocalDefaults.CustomApiUrl) takes it.
        public string Host { get; }
        public string BaseUrl => "https://" + Host;
        public string DataFolder { get; }

        /// <summary>
        /// On Unix, Environment.SetEnvironmentVariable changes only .NET's own copy of the
        /// environment. libc's setenv changes the native one that OpenSSL reads.
        /// </summary>
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        private static string ServerFolder
        {
            get
            {
                var output = new DirectoryInfo(AppContext.BaseDirectory);
                // built with --artifacts-path: artifacts/bin/SelmeTia.Tests/debug beside artifacts/bin/SelmeTia.Server/debug
                if (output.Parent.Name == "SelmeTia.Tests")
                    return Path.Combine(output.Parent.Parent.FullName, "SelmeTia.Server", output.Name);
                // Otherwise walk up to the folder holding SelmeTia.sln. If no parent holds it,
                // root becomes null and this throws.
                var root = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(root.FullName, "SelmeTia.sln")))
                    root = root.Parent;
                return Path.Combine(root.FullName, "stubs", "Server", "bin", output.Parent.Name, "net10.0");
            }
        }

        // Before any TLS connection of the test process: .NET on Linux reads the trusted roots once, through
        // OpenSSL, which reads SSL_CERT_FILE from the process environment itself.
        [ModuleInitializer]
        internal static void TrustCertificate()
        {
            var certificate = Path.Combine(ServerFolder, "cert.pem");
            Environment.SetEnvironmentVariable("SSL_CERT_FILE", certificate);
            setenv("SSL_CERT_FILE", certificate, 1);
        }

        public ServerStandIn() : this(0)
        {
        }

        // A stand-in whose pharmacy takes orderStepSeconds per order status step (the settings' default is a minute).
        public static ServerStandIn WithOrderStepSeconds(int orderStepSeconds) => new ServerStandIn(orderStepSeconds);

        private ServerStandIn(int orderStepSeconds)
        {
            var server = ServerFolder;
            DataFolder = Path.Combine(Path.GetTempPath(), "selmetia-server-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            // Port 0 lets the server pick a free port, which it prints in its listening line.
            foreach (var argument in new[] { Path.Combine(server, "SelmeTia.Server.dll"), "--port", "0", "--data", DataFolder, "--client-id", ClientId, "--client-secret", ClientSecret })
                start.ArgumentList.Add(argument);
            // With 0 no settings file is passed, and the server's default step applies.
            if (orderStepSeconds > 0)
            {
                Directory.CreateDirectory(DataFolder);
                var settings = Path.Combine(DataFolder, "settings.json");
                File.WriteAllText(settings, "{ \"orderStepSeconds\": " + orderStepSeconds + " }");
                start.ArgumentList.Add("--settings");
                start.ArgumentList.Add(settings);
            }
            _process = new Process { StartInfo = start };
            // The handlers run on other threads, so the list is locked. A null Data marks the end
            // of a stream.
            _process.OutputDataReceived += (sender, e) => { lock (_output) if (e.Data != null) _output.Add(e.Data); };
            _process.ErrorDataReceived += (sender, e) => { lock (_output) if (e.Data != null) _output.Add(e.Data); };
            _process.Start();
            // Both streams are read asynchronously, so neither pipe fills up and stalls the
            // server.
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            var listening = WaitForLine(new Regex(@"listening on https://(127\.0\.0\.1:\d+/)"), TimeSpan.FromSeconds(60));
            if (listening == null)
            {
                // Stops the process and removes its data folder before throwing with everything it
                // printed.
                Dispose();
                throw new InvalidOperationException("the server stand-in did not start: " + string.Join("\n", _output));
            }
            Host = listening.Groups[1].Value;
        }

        // The newest one-time code that the stand-in's mail or SMS gateway sent to target and that no test took yet.
        public string TakeCode(string target)
        {
            // \D* skips the text before the code, and the first six digits after the target are
            // taken as the code.
            var code = WaitForLine(new Regex(@"^\[(mail|sms)\] " + Regex.Escape(target) + @": \D*(\d{6})"), TimeSpan.FromSeconds(10), _codesTaken);
            // null when no new code appears within 10 s.
            if (code == null)
                return null;
            _codesTaken.Add(code.Value);
            return code.Groups[2].Value;
        }

        // The link in the mail the stand-in sent to email, opened in a browser.
        public async Task<HttpStatusCode> OpenVerificationLink(string email, string code = null)
        {
            using (var browser = new HttpClient())
                return (await browser.GetAsync(BaseUrl + "account/verify/email?email=" + Uri.EscapeDataString(email) + "&code=" + (code ?? TakeCode(email)))).StatusCode;
        }

        private Match WaitForLine(Regex pattern, TimeSpan timeout, HashSet<string> skip = null)
        {
            var until = DateTime.UtcNow + timeout;
            // Gives up early once the server process has exited.
            while (DateTime.UtcNow < until && !_process.HasExited)
            {
                lock (_output)
                {
                    // LastOrDefault: the newest matching line not yet taken wins.
                    var match = _output.Select(l => pattern.Match(l)).LastOrDefault(m => m.Success && (skip == null || !skip.Contains(m.Value)));
                    if (match != null)
                        return match;
                }
                Thread.Sleep(50);
            }
            return null;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill(true);
            _process.WaitForExit();
            _process.Dispose();
            if (Directory.Exists(DataFolder))
                Directory.Delete(DataFolder, true);
        }
    }
}
