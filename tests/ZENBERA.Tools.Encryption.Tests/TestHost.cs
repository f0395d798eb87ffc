/*
 * Test helpers: TestHost builds bUnit contexts wired like the app, local HTTP endpoints that are
 * either down or serve fixed bytes, and short-lived self-signed certificates; StoreCertificates
 * keeps certificates in the user store for the span of a using block.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;

namespace ZENBERA.Tools.Encryption.Tests;

/// <summary>
/// A bUnit context with the services as Program registers them, the settings given here and a
/// file picker that returns the test's own paths.
/// </summary>
public static class TestHost
{
    public static BunitContext Create(string botPath, string internetUrl, string extranetUrl, params string[] pickedPaths)
    {
        var ctx = new BunitContext();
        // Loose mode answers any JS call that has not been set up with a default, so bool probes
        // read false unless a test sets them up.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Settings:BotCertificate:Path"] = botPath,
            ["Settings:BotCertificate:InternetUrl"] = internetUrl,
            ["Settings:BotCertificate:ExtranetUrl"] = extranetUrl,
        }).Build();
        // The test picker is added after Program's registrations, and the last registration is the
        // one resolved, so it replaces the console picker.
        Program.AddServices(ctx.Services, configuration);
        ctx.Services.AddSingleton<IFilePicker>(new TestFilePicker(pickedPaths));
        return ctx;
    }

    /// <summary>A URL on 127.0.0.1 where nothing listens.</summary>
    public static string DownUrl() => $"http://127.0.0.1:{FreePort()}/BOT.cer";

    /// <summary>Serves the given bytes on 127.0.0.1 until disposed.</summary>
    public static HttpListener Serve(byte[] content, out string url)
    {
        var listener = new HttpListener();
        // HttpListener prefixes must end with '/'; BOT.cer is appended only after the prefix is
        // registered, and requests under the prefix still match it.
        url = $"http://127.0.0.1:{FreePort()}/";
        listener.Prefixes.Add(url);
        listener.Start();
        _ = Task.Run(async () =>
        {
            // Answers every request, whatever its path, with the same bytes.
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                context.Response.OutputStream.Write(content);
                context.Response.Close();
            }
        });
        url += "BOT.cer";
        return listener;
    }

    public static X509Certificate2 NewCertificate(string subject, DateTimeOffset notBefore, DateTimeOffset notAfter)
        => new CertificateRequest(subject, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(notBefore, notAfter);

    /// <summary>
    /// Binding port 0 lets the OS pick a free port; stopping the listener releases it for the
    /// caller.
    /// </summary>
    private static int FreePort()
    {
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        return port;
    }

    /// <summary>
    /// Returns the same paths on every pick; single picks are not supported.
    /// </summary>
    private class TestFilePicker(string[] paths) : IFilePicker
    {
        public Task<FileResult> PickAsync(PickOptions options = null) => throw new NotSupportedException();

        public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
            => Task.FromResult(paths.Select(path => new FileResult(path)));
    }
}

/// <summary>
/// Certificates with keys in the current user's personal store until disposed.
/// </summary>
public sealed class StoreCertificates : IDisposable
{
    private readonly X509Store store = new(StoreName.My, StoreLocation.CurrentUser);
    private readonly X509Certificate2Collection certificates;

    public StoreCertificates(params X509Certificate2[] certificates)
    {
        store.Open(OpenFlags.ReadWrite);
        // The collection is kept so that Dispose removes exactly these certificates.
        store.AddRange(this.certificates = new X509Certificate2Collection(certificates));
    }

    public void Dispose()
    {
        store.RemoveRange(certificates);
        store.Dispose();
    }
}
