/*
 * Drives the Decrypt and EncryptAndSign pages end to end through the file step, with real files in
 * a temp directory handed to the test picker. Each test first clicks without the needed input to
 * see the blocking message and no output, then supplies that input and checks the written files.
 * Decryption is checked by file content, signing by unwrapping the .p7m with the BOT key and
 * verifying the signature.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Bunit;
using Xunit;
using ZENBERA.Tools.Encryption.Components.Pages;

namespace ZENBERA.Tools.Encryption.Tests;

public class FilesTests
{
    [Fact]
    public void DecryptWritesEachFileBesideItOrShowsItsError()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // Fixed keys and IV, so that the wrong key always fails its padding check.
        byte[] key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray(), otherKey = new byte[32], iv = new byte[16];
        // Writes the IV followed by the ciphertext of the file's own name, the layout that Decrypt
        // expects, so each output must read back as its input's name.
        string Encrypt(string name, byte[] withKey)
        {
            using var aes = Aes.Create();
            aes.Key = withKey;
            File.WriteAllBytes(Path.Combine(dir, name), [.. iv, .. aes.EncryptCbc(System.Text.Encoding.UTF8.GetBytes(name), iv)]);
            return Path.Combine(dir, name);
        }
        string[] files = [Encrypt("report.csv.enc", key), Encrypt("notes.txt.enc", key), Encrypt("other.txt.enc", otherKey)];
        // Both sites are down and BOT.cer does not exist, neither of which the decrypt branch
        // uses.
        using var ctx = TestHost.Create(Path.Combine(dir, "BOT.cer"), TestHost.DownUrl(), TestHost.DownUrl(), files);
        var page = ctx.Render<Decrypt>();

        page.Find("#btnSelectFiles").Click();
        Assert.Equal("Please enter PassKey.", page.Find("#accordionProcessFiles .accordion-header .badge").TextContent);
        Assert.Equal(3, Directory.GetFiles(dir).Length);

        // The Base64 of 32 bytes is 44 characters, which passes the length check.
        page.Find("#accordionPassKey input").Input(Convert.ToBase64String(key));
        page.Find("#btnPassKeyContinue").Click();
        page.Find("#btnSelectFiles").Click();

        Assert.Equal("report.csv.enc", File.ReadAllText(Path.Combine(dir, "report.csv")));
        Assert.Equal("notes.txt.enc", File.ReadAllText(Path.Combine(dir, "notes.txt")));
        // The all-zero key fails the padding check, so no output is written and the third result
        // badge holds the error.
        Assert.False(File.Exists(Path.Combine(dir, "other.txt")));
        var results = page.FindAll("#accordionProcessFiles .accordion-body-content .badge");
        Assert.Contains(Path.Combine(dir, "report.csv"), results[0].TextContent);
        Assert.Contains("text-bg-danger", results[2].ClassName);
    }

    [Fact]
    public void EncryptAndSignWritesP7mForTheBotSignedByTheChosenSigner()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var file = Path.Combine(dir, "report.csv");
        File.WriteAllText(file, "report");
        using var bot = TestHost.NewCertificate("CN=BOT " + Guid.NewGuid(), DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        using var signer = TestHost.NewCertificate("CN=Signer " + Guid.NewGuid(), DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        // Putting the signer in the store lets the certificate step list it; the internet site
        // below serves the BOT certificate that becomes the recipient.
        using var store = new StoreCertificates(signer);
        using var internet = TestHost.Serve(bot.Export(X509ContentType.Cert), out var internetUrl);
        using var ctx = TestHost.Create(Path.Combine(dir, "BOT.cer"), internetUrl, TestHost.DownUrl(), file);
        var page = ctx.Render<EncryptAndSign>();

        page.Find("#btnSelectFiles").Click();
        Assert.Equal("Please select signer certificate.", page.Find("#accordionProcessFiles .accordion-header .badge").TextContent);
        Assert.False(File.Exists(file + ".p7m"));

        // Token off (bUnit's loose JSInterop reads both switches as off) lists the signer.
        page.Find("#chkTokenOnly").Click();
        page.Find($"[id='{signer.SerialNumber}']").Click();
        page.Find("#btnSelectFiles").Click();

        var enveloped = new EnvelopedCms();
        enveloped.Decode(File.ReadAllBytes(file + ".p7m"));
        // The BOT certificate carries its private key from CreateSelfSigned, which is what opens
        // the envelope.
        enveloped.Decrypt(new X509Certificate2Collection(bot));
        var signed = new SignedCms();
        signed.Decode(enveloped.ContentInfo.Content);
        // Passing true checks the signature alone, without building a chain for the self-signed
        // signer.
        signed.CheckSignature(true);
        Assert.Equal(signer.Thumbprint, signed.SignerInfos[0].Certificate.Thumbprint);
        Assert.Equal("report"u8.ToArray(), signed.ContentInfo.Content);
    }
}
