// The stand-in web, for the servers that can't be had here: the link helper
// https://shop.linkhelper.example, the Lazada and Shopee pages that a user's link names and the
// image hosts, whose files are under site/HOST/PATH. Kestrel on loopback (http and https, with a
// self-signed certificate for those hosts, trusted while it runs) behind a proxy port: CONNECT
// goes through to the https port, any other request, as it came, to the http port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public class Web : IDisposable
{
    const string Helper = "shop.linkhelper.example";
    static readonly string site = Path.Combine(AppContext.BaseDirectory, "site");
    readonly TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
    readonly X509Certificate2 certificate;
    readonly WebApplication app;
    readonly int httpPort, httpsPort;

    public Web()
    {
        certificate = MakeCertificate(Directory.GetDirectories(site).Select(Path.GetFileName).Append(Helper));
        using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            store.Open(OpenFlags.ReadWrite);
            store.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
        }
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(IPAddress.Loopback, 0);
            kestrel.Listen(IPAddress.Loopback, 0, listen => listen.UseHttps(certificate));
        });
        app = builder.Build();
        app.Run(Answer);
        app.StartAsync().Wait();
        var urls = app.Urls.Select(u => new Uri(u)).ToList();
        httpPort = urls.First(u => u.Scheme == "http").Port;
        httpsPort = urls.First(u => u.Scheme == "https").Port;
        proxy.Start();
        _ = Accept();
    }

    public Uri Proxy => new Uri("http://" + proxy.LocalEndpoint);

    static X509Certificate2 MakeCertificate(IEnumerable<string> hosts)
    {
        using (var key = RSA.Create(2048))
        {
            var request = new CertificateRequest("CN=Shpee Link Shortener stand-in web", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            foreach (var host in hosts)
            {
                names.AddDnsName(host);
            }
            request.CertificateExtensions.Add(names.Build());
            using (var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30)))
            {
                return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
            }
        }
    }

    static async Task Answer(HttpContext context)
    {
        var request = context.Request;
        if (request.Host.Host == Helper && request.Path == "/lazada_getdataurl_post.php")
        {
            // The body is the app's myProduct JSON.
            var product = (await JsonDocument.ParseAsync(request.Body)).RootElement;
            var fields = new[] { "pname", "plink", "img1", "img2", "img3", "img4" }.Select(f => product.GetProperty(f).GetString());
            await context.Response.WriteAsync(string.IsNullOrEmpty(fields.First()) ? "DATA PROBLEM" : string.Join("<br>", fields));
        }
        else if (request.Host.Host == Helper && request.Path == "/shopee_getdataurl.php")
        {
            string link = request.Query["link"];
            var uri = new Uri(link);
            var file = SiteFile(uri.Host, uri.AbsolutePath);
            var page = File.Exists(file) ? File.ReadAllText(file) : "";
            var title = Regex.Match(page, "<title>(.+?)</title>");
            var images = Regex.Matches(page, "<meta property=\"og:image\" content=\"([^\"]+)\"").Select(m => m.Groups[1].Value);
            await context.Response.WriteAsync(title.Success ? string.Join("<br>", images.Prepend(link).Prepend(title.Groups[1].Value)) : "DATA PROBLEM");
        }
        else
        {
            var file = SiteFile(request.Host.Host, request.Path);
            if (!File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = file.EndsWith(".png") ? "image/png" : "text/html";
            await context.Response.SendFileAsync(file);
        }
    }

    static string SiteFile(string host, string path) => Path.Combine(site, host, path.TrimStart('/'));

    async Task Accept()
    {
        while (true)
        {
            _ = Tunnel(await proxy.AcceptTcpClientAsync());
        }
    }

    async Task Tunnel(TcpClient client)
    {
        using (client)
        using (var server = new TcpClient())
        {
            var near = client.GetStream();
            var first = new byte[8192];
            int read = await near.ReadAsync(first);
            bool connect = Encoding.ASCII.GetString(first, 0, read).StartsWith("CONNECT ");
            await server.ConnectAsync(IPAddress.Loopback, connect ? httpsPort : httpPort);
            var far = server.GetStream();
            if (connect)
            {
                await near.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
            }
            else
            {
                await far.WriteAsync(first, 0, read);
            }
            await Task.WhenAny(near.CopyToAsync(far), far.CopyToAsync(near));
        }
    }

    public void Dispose()
    {
        proxy.Stop();
        app.StopAsync().Wait();
        using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            store.Open(OpenFlags.ReadWrite);
            store.Remove(certificate);
        }
    }
}
