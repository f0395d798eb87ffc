/*
 * Renders ProcessCertificates under bUnit to check where the BOT certificate comes from and how
 * the signer list follows its switches. The first test runs two contexts in order against one temp
 * file: the first writes the downloaded certificate there, and the second, with both sites down,
 * must fall back to that file. The second test puts two signers in the user store and drives the
 * switches and the choice of signer through clicks and JSInterop answers.
 */
using System.Security.Cryptography.X509Certificates;
using Bunit;
using Microsoft.AspNetCore.Components;
using Xunit;
using ZENBERA.Tools.Encryption.Components.Layout;

namespace ZENBERA.Tools.Encryption.Tests;

public class CertificateTests
{
    private const string Warning = "Could not download latest BOT Public Certificate.";

    [Fact]
    public void BotCertificateFallsBackToTheExtranetThenToTheFileLeft()
    {
        // A fresh Guid keeps the subject unique, so a match in the markup can only come from this
        // certificate.
        var bot = TestHost.NewCertificate("CN=Test BOT " + Guid.NewGuid(), DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var path = Path.GetTempFileName();
        try
        {
            // The internet URL is down and the extranet one serves the certificate, so the
            // download must fall back to the extranet.
            using (var extranet = TestHost.Serve(bot.Export(X509ContentType.Cert), out var extranetUrl))
            using (var ctx = TestHost.Create(path, TestHost.DownUrl(), extranetUrl))
            {
                var cut = ctx.Render<ProcessCertificates>();

                Assert.Equal(bot.RawData, File.ReadAllBytes(path));
                Assert.Contains(bot.Subject, cut.Markup);
                Assert.Contains("images/check-circle-fill-valid.svg", cut.Find("#accordionBotPublicCertificate .accordion-header").InnerHtml);
                Assert.DoesNotContain(Warning, cut.Markup);
            }

            // With both sites down the warning shows, yet the subject still shows, read from the
            // file that the block above wrote.
            using (var ctx = TestHost.Create(path, TestHost.DownUrl(), TestHost.DownUrl()))
            {
                var cut = ctx.Render<ProcessCertificates>();

                Assert.Contains(Warning, cut.Markup);
                Assert.Contains(bot.Subject, cut.Markup);
            }
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void SignerCertificatesFollowTheSwitchesAndTheChoiceShowsInTheHeader()
    {
        var id = Guid.NewGuid().ToString();
        using var valid = TestHost.NewCertificate("CN=Valid Signer " + id, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        using var expired = TestHost.NewCertificate("CN=Expired Signer " + id, DateTimeOffset.Now.AddDays(-10), DateTimeOffset.Now.AddDays(-1));
        using var store = new StoreCertificates(valid, expired);
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, TestHost.NewCertificate("CN=BOT", DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1)).Export(X509ContentType.Cert));
        try
        {
            using var ctx = TestHost.Create(path, TestHost.DownUrl(), TestHost.DownUrl());
            var cut = ctx.Render<ProcessCertificates>(p => p.Add(x => x.Type, "EncryptAndSign"));
            Assert.DoesNotContain(id, cut.Markup);

            // The token probes answer only on Windows, so the signers show once Token is off. Both
            // switches read as off (bUnit's loose JSInterop answers false) until Valid is set up.
            var validSwitch = cut.Find("#chkCertValid").GetAttribute("blazor:elementReference");
            cut.Find("#chkCertValid").Click();
            var list = cut.Find("#accordionSignerCertificate .accordion-body-content").InnerHtml;
            // InRange fails if either subject is missing, because a missing one gives -1, so it
            // proves that both are listed with the valid one first.
            Assert.InRange(list.IndexOf(valid.Subject), 0, list.IndexOf(expired.Subject) - 1);

            // Answers true only for the Valid switch's element, so the next click filters out the
            // expired signer.
            ctx.JSInterop.Setup<bool>("isChecked", i => ((ElementReference)i.Arguments[0]).Id == validSwitch).SetResult(true);
            cut.Find("#chkCertValid").Click();
            list = cut.Find("#accordionSignerCertificate .accordion-body-content").InnerHtml;
            Assert.Contains(valid.Subject, list);
            Assert.DoesNotContain(expired.Subject, list);

            // Signer entries carry their certificate's serial number as their id.
            cut.Find($"[id='{valid.SerialNumber}']").Click();
            Assert.Equal(valid.Subject, cut.Find("#accordionSignerCertificate .accordion-header .badge").TextContent.Trim());
            ctx.JSInterop.VerifyInvoke("btnAccordianSignerCertificateCollapse");
        }
        finally
        {
            File.Delete(path);
        }
    }
}
