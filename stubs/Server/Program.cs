// Stands in for the SelmeTia backend: the MedApi REST API (IMedApi), the Azure Mobile Apps tables of the
// synced store and the Firebase function (IMedApiFirebase), on 127.0.0.1 over HTTPS, with its state in
// a data folder. Start: dotnet run --project stubs/Server -- --port 5443 --data ./data
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace SelmeTia.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = Settings.Load(args);
            var home = AppContext.BaseDirectory;
            var certificate = X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(home, "cert.pem")),
                File.ReadAllText(Path.Combine(home, "key.pem")));

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = home });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel =>
                kestrel.Listen(IPAddress.Loopback, settings.Port, listen => listen.UseHttps(certificate)));
            var app = builder.Build();

            var backend = new Backend(settings, new Store(settings.DataFolder), new Seed(Path.Combine(home, "seed")));
            AccountEndpoints.Map(app, backend);
            UserEndpoints.Map(app, backend);
            PharmacyEndpoints.Map(app, backend);
            BackupEndpoints.Map(app, backend);
            TableEndpoints.Map(app, backend);

            app.Start();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            backend.BaseUrl = address.TrimEnd('/') + "/";
            Console.WriteLine("SelmeTia server stand-in listening on " + backend.BaseUrl + " (data: " + Path.GetFullPath(settings.DataFolder) + ")");
            app.WaitForShutdown();
        }
    }
}
