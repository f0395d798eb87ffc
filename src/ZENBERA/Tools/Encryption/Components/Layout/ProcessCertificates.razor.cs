/*
 * Renders a certificate panel for a Blazor page. One collapsible section shows the BOT public
 * certificate. When Type is "EncryptAndSign", a second section lets the user pick a signer
 * certificate from the current user's personal store. OnInitialized runs before the first render:
 * it downloads and loads the BOT certificate and, for that type, fills the signer list with both
 * filters on. The injected ShareVariables holds BotCert, SignerCerts and SignerCert, which the
 * render reads and the click handlers write; toggling a filter switch rebuilds the list, and
 * clicking a certificate stores it as SignerCert.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using ZENBERA.Tools.Encryption.Data.Interfaces;

namespace ZENBERA.Tools.Encryption.Components.Layout
{
    public class ProcessCertificates : ComponentBase
    {
        /// <summary>
        /// Bootstrap grid widths for the label column; paired with ValueColumnClass they fill the
        /// 12-column row at each breakpoint (xl 1+11, lg 2+10, md 4+8), while at sm and xs both
        /// take 12 and stack.
        /// </summary>
        private const string LabelColumnClass = "col-xl-1 col-lg-2 col-md-4 col-sm-12 col-xs-12 px-2 text-end";
        private const string ValueColumnClass = "col-xl-11 col-lg-10 col-md-8 col-sm-12 col-xs-12 px-2 text-start";

        [Inject]
        private ShareVariables _shareVariables { get; set; }

        [Inject]
        private IJSRuntime _js { get; set; }

        [Inject]
        private Libraries.Interfaces.IDaInternetManager _daInternetManager { get; set; }

        [Inject]
        private Libraries.Interfaces.IDaExtranetManager _daExtranetManager { get; set; }

        [Inject]
        private ConfigVariables _configs { get; set; }

        /// <summary>
        /// Only the exact value "EncryptAndSign" adds the signer section and loads signer
        /// certificates; any other value, including null, shows just the BOT section.
        /// </summary>
        [Parameter]
        public string Type { get; set; }

        /// <summary>
        /// Set from the download calls' return value, so it stays false when both downloads fail or
        /// throw, which makes the render show the warning badge. Once true, later GetBotCertificate
        /// calls on this instance skip downloading.
        /// </summary>
        private bool certLoaded = false;

        /// <summary>
        /// Sequence numbers are fixed literals so the diff can match frames between renders. Inside
        /// the foreach the same numbers 68–80 repeat for every certificate, because they identify a
        /// source position rather than an item.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "accordion shadow rounded");
            builder.AddAttribute(2, "id", "accordionBotPublicCertificate");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "accordion-item");
            builder.OpenElement(5, "h2");
            builder.AddAttribute(6, "class", "accordion-header");
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "accordion-button collapsed");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "data-bs-toggle", "collapse");
            builder.AddAttribute(11, "data-bs-target", "#collapseBotPublicCertificate");
            builder.AddAttribute(12, "aria-expanded", "true");
            builder.AddAttribute(13, "aria-controls", "collapseOne");
            // The icon depends only on the certificate's date window, so a certificate loaded from
            // an older file on disk can still show the valid icon.
            builder.AddMarkupContent(14, IconMarkup(CheckValidCertificate(_shareVariables.BotCert) ? "check-circle-fill-valid" : "x-circle-fill-invalid"));
            builder.AddMarkupContent(15, "<strong class=\"pe-3\">BOT Public Certificate</strong>");
            // certLoaded is false here when neither the internet nor the extranet manager reported
            // a successful download during OnInitialized.
            if (!certLoaded)
                builder.AddMarkupContent(16, "<h5><span class=\"badge text-bg-warning text-start text-wrap\">Could not download latest BOT Public Certificate.</span></h5>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "id", "collapseBotPublicCertificate");
            builder.AddAttribute(19, "class", "accordion-collapse collapse");
            builder.AddAttribute(20, "data-bs-parent", "#accordionBotPublicCertificate");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "accordion-body");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "accordion-body-content");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "row py-1 px-3");
            builder.OpenElement(27, "label");
            builder.AddAttribute(28, "class", "btn btn-lg btn-sm btn-outline-secondary");
            builder.AddAttribute(29, "for", "xxx");
            // The helper opens its own region at sequence 30, so its internal numbering starting
            // at 0 does not collide with the numbers used here.
            RenderCertificateDetails(builder, 30, _shareVariables.BotCert);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (Type == "EncryptAndSign")
            {
                builder.AddMarkupContent(31, "<br>");
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "accordion shadow rounded");
                builder.AddAttribute(34, "id", "accordionSignerCertificate");
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "accordion-item");
                builder.OpenElement(37, "h2");
                builder.AddAttribute(38, "class", "accordion-header");
                builder.OpenElement(39, "button");
                builder.AddAttribute(40, "class", "accordion-button collapsed");
                builder.AddAttribute(41, "type", "button");
                builder.AddAttribute(42, "data-bs-toggle", "collapse");
                builder.AddAttribute(43, "data-bs-target", "#collapseSignerCertificate");
                builder.AddAttribute(44, "aria-expanded", "true");
                builder.AddAttribute(45, "aria-controls", "collapseOne");

                // Three states: no selection gives the invalid icon, a selection inside its date
                // window gives the valid icon, and a selected but expired or not-yet-valid
                // certificate gives the warning icon.
                string signerIcon;
                if (_shareVariables.SignerCert == null)
                    signerIcon = "x-circle-fill-invalid";
                else if (CheckValidCertificate(_shareVariables.SignerCert))
                    signerIcon = "check-circle-fill-valid";
                else
                    signerIcon = "exclamation-circle-fill-warning";
                builder.AddMarkupContent(46, IconMarkup(signerIcon));

                builder.AddMarkupContent(47, "<strong class=\"pe-3\"><span>Signer Certificate</span></strong>");
                if (_shareVariables.SignerCert == null)
                {
                    builder.AddMarkupContent(48, "<h5><span class=\"badge text-bg-danger text-start text-wrap\">Please select signer certificate.</span></h5>");
                }
                else
                {
                    builder.OpenElement(49, "h5");
                    builder.OpenElement(50, "span");
                    builder.AddAttribute(51, "class", "badge text-bg-primary text-start text-wrap");
                    builder.AddContent(52, _shareVariables.SignerCert.Subject);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "id", "collapseSignerCertificate");
                builder.AddAttribute(55, "class", "accordion-collapse collapse");
                builder.AddAttribute(56, "data-bs-parent", "#accordionSignerCertificate");
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "accordion-body");
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "accordion-body-header");
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "row py-1 px-3");
                // Each lambda stores the captured input's ElementReference in its field, which
                // GetSignerCertificates() later passes to JavaScript to read the switch state.
                RenderFilterSwitch(builder, 63, "chkCertValid", "Enable to list valid certificate only, Disable to show all.", "Valid", value => chkCertValid = value);
                RenderFilterSwitch(builder, 64, "chkTokenOnly", "Enable to list certificate from token only, Disable to show all.", "Token", value => chkTokenOnly = value);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(65, "<hr>");

                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "accordion-body-content");
                // SignerCerts is filled in OnInitialized for this same Type, and it is replaced by
                // a new list whenever a filter switch is clicked.
                foreach (var cert in _shareVariables.SignerCerts)
                {
                    builder.OpenElement(68, "div");
                    builder.AddAttribute(69, "class", "row py-1 px-3");
                    builder.OpenElement(70, "input");
                    builder.AddAttribute(71, "type", "radio");
                    builder.AddAttribute(72, "class", "btn-check");
                    builder.AddAttribute(73, "name", "signer-certificate");
                    // The serial number links the hidden radio input to its label, so clicking the
                    // label's certificate details checks the radio and fires its onclick.
                    builder.AddAttribute(74, "id", cert.SerialNumber);
                    builder.AddAttribute(75, "autocomplete", "off");
                    // The lambda captures this iteration's cert, so each row selects its own
                    // certificate. EventCallback re-renders the component after the handler
                    // completes, so the header then shows the new subject.
                    builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectSignerCertificate(cert)));
                    builder.CloseElement();
                    builder.OpenElement(77, "label");
                    builder.AddAttribute(78, "class", "btn btn-lg btn-sm btn-outline-secondary");
                    builder.AddAttribute(79, "for", cert.SerialNumber);
                    RenderCertificateDetails(builder, 80, cert);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Builds raw img markup, so iconName must be a file name under images/ without the .svg
        /// extension.
        /// </summary>
        private static string IconMarkup(string iconName)
        {
            return "<img src=\"images/" + iconName + ".svg\" class=\"icon\">";
        }

        private void RenderCertificateDetails(RenderTreeBuilder builder, int sequence, X509Certificate2 cert)
        {
            // OpenRegion gives this helper a private sequence space, so it can be called at both
            // 30 and 80 while still numbering its frames from 0.
            builder.OpenRegion(sequence);

            RenderLabelledRow(builder, 0, "Subject :", cert.Subject);
            RenderLabelledRow(builder, 1, "Issuer :", cert.Issuer);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row px-1");
            // The empty label cell keeps the validity badge aligned under the Subject and Issuer
            // values.
            builder.AddMarkupContent(4, "<div class=\"" + LabelColumnClass + "\"></div>");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", ValueColumnClass);
            builder.OpenElement(7, "span");
            // The badge is green for a certificate inside its date window and warning-coloured
            // otherwise, matching CheckValidCertificate.
            builder.AddAttribute(8, "class", "badge text-wrap " + GetValidCertificateStyle(cert));
            builder.AddContent(9, "From ");
            builder.AddContent(10, cert.NotBefore);
            builder.AddContent(11, " To ");
            builder.AddContent(12, cert.NotAfter);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        private static void RenderLabelledRow(RenderTreeBuilder builder, int sequence, string label, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row px-1");
            // The label goes in as raw markup, while the value below is added with AddContent as
            // text, so a subject or issuer string is displayed literally rather than parsed.
            builder.AddMarkupContent(2, "<div class=\"" + LabelColumnClass + "\"><strong>" + label + "</strong></div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", ValueColumnClass);
            builder.AddContent(5, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one switch input plus its label. Its click handler re-reads both switches and
        /// rebuilds the signer list, and captureReference receives the input's element reference.
        /// </summary>
        private void RenderFilterSwitch(RenderTreeBuilder builder, int sequence, string id, string title, string label, Action<ElementReference> captureReference)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-xl-1 col-md-2 col-sm-3 col-xs-12");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "form-check form-switch");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "class", "form-check-input");
            builder.AddAttribute(6, "type", "checkbox");
            builder.AddAttribute(7, "role", "switch");
            builder.AddAttribute(8, "id", id);
            builder.AddAttribute(9, "data-bs-toggle", "tooltip");
            builder.AddAttribute(10, "data-bs-placement", "top");
            builder.AddAttribute(11, "data-bs-title", title);
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GetSignerCertificates()));
            // The switch starts checked, which matches the (true, true) filter that OnInitialized
            // applies to the first list.
            builder.AddAttribute(13, "checked");
            builder.AddElementReferenceCapture(14, captureReference);
            builder.CloseElement();
            builder.AddMarkupContent(15, "<label class=\"form-check-label\" for=\"" + id + "\">" + label + "</label>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Runs before the first render, so BotCert and SignerCerts are already set when
        /// BuildRenderTree reads them.
        /// </summary>
        protected override void OnInitialized()
        {
            _shareVariables.BotCert = GetBotCertificate();
            // Clears any signer selection left in the shared state, so the signer header starts
            // with the "Please select" badge.
            _shareVariables.SignerCert = null;

            if (Type == "EncryptAndSign")
                GetSignerCertificates(true, true);
        }

        /// <summary>
        /// Both bounds are inclusive and compared with the local clock. For example, a certificate
        /// valid from 1 Jan to 31 Dec is valid at any moment within that range and invalid a second
        /// after NotAfter.
        /// </summary>
        public static bool CheckValidCertificate(X509Certificate2 cert)
        {
            if (DateTime.Now >= cert.NotBefore && DateTime.Now <= cert.NotAfter)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Tries the internet manager first and the extranet manager only if the first did not set
        /// certLoaded. Exceptions from either are logged and swallowed. The certificate is then
        /// always read from the configured path, whatever the downloads returned.
        /// </summary>
        public X509Certificate2 GetBotCertificate()
        {
            try
            {
                if (!certLoaded)
                {
                    certLoaded = _daInternetManager.DownloadBotCertificate(_configs.Settings.BotCertificate.Path);

                    Serilog.Log.Information("Downloaded Bot Certificate From Internet");
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Fail to Download Bot Certificate From Internet");
            }

            try
            {
                // A thrown exception or a false result from the internet attempt leaves certLoaded
                // false, so this fallback runs in both cases.
                if (!certLoaded)
                {
                    certLoaded = _daExtranetManager.DownloadBotCertificate(_configs.Settings.BotCertificate.Path);

                    Serilog.Log.Information("Downloaded Bot Certificate From Extranet");
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Fail to Download Bot Certificate From Extranet");
            }

            // Reads whatever file is at the path, so when both downloads fail the result depends
            // on a file already being there.
            return new X509Certificate2(_configs.Settings.BotCertificate.Path);
        }

        /// <summary>
        /// Lists certificates from the current user's personal store that have a private key, then
        /// filters them by token detection and by date window, and stores the sorted result in
        /// SignerCerts.
        /// </summary>
        private void GetSignerCertificates(bool tokenOnly, bool validOnly)
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);

                // A fresh list on each call, so earlier results and filter choices are discarded.
                _shareVariables.SignerCerts = new List<X509Certificate2>();

                Serilog.Log.Debug("Opened X509Store.");
                foreach (var cert in store.Certificates)
                {
                    Serilog.Log.Debug("Certificate Subject: {subject}, SerialNumber: {serial}, Thumbprint: {thumbprint}, NotBefore: {notbefore}, NotAfter: {notafter}", cert.SubjectName.Name, cert.SerialNumber, cert.Thumbprint, cert.NotBefore, cert.NotAfter);

                    // Certificates without a private key cannot sign, so they never reach the
                    // list.
                    if (cert.HasPrivateKey)
                    {
                        bool isTokenDriver_803 = false;
                        bool isTokenDriver_1081 = false;
                        bool isTokenDriver;

                        try
                        {
                            using var rsaKey = cert.GetRSAPrivateKey();
                            // This check works only when the key is an RSACryptoServiceProvider;
                            // any other key type makes the cast throw, and the catch leaves the
                            // flag false.
                            isTokenDriver_803 = ((RSACryptoServiceProvider)rsaKey).CspKeyContainerInfo.HardwareDevice;

                            Serilog.Log.Information("Checked is token for safenet driver 8.0 SP2 result is {isToken}", isTokenDriver_803);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "(RSACryptoServiceProvider)cert.GetRSAPrivateKey()).CspKeyContainerInfo.HardwareDevice");
                        }

                        try
                        {
                            using var key = cert.GetRSAPrivateKey();
                            // This second check covers keys exposed through CNG instead: the
                            // provider name is lowercased, so a name like "Example Smart Card
                            // Provider" contains "smart card" and counts as a token.
                            if (key is RSACng rsaCng)
                            {
                                string keyProvider = rsaCng.Key.Provider.Provider.ToLower();
                                Serilog.Log.Debug("RSACng Key Provider: {provider}", keyProvider);

                                isTokenDriver_1081 = keyProvider.Contains("safenet") || keyProvider.Contains("smart card");

                                Serilog.Log.Information("Checked is token for safenet driver 10.8 R9 or later result is {isToken}", isTokenDriver_1081);
                            }

                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "cert.GetRSAPrivateKey() as RSACng");

                        }

                        // Either detection is enough to treat the key as held on a hardware token.
                        isTokenDriver = isTokenDriver_803 || isTokenDriver_1081;

                        // Each filter is skipped when its flag is off. With tokenOnly=true and
                        // validOnly=false, an expired certificate on a token is added, while a
                        // valid one that is not on a token is not.
                        if ((isTokenDriver || !tokenOnly) && (CheckValidCertificate(cert) || !validOnly))
                        {
                            Serilog.Log.Debug("Added Certificate: {@cert}", cert);
                            _shareVariables.SignerCerts.Add(cert);
                        }
                    }
                }

                // Sorts valid certificates first (true ranks above false when descending), then by
                // subject A–Z, then by the latest NotAfter first. Two certificates with the same
                // subject therefore list the one expiring later first.
                _shareVariables.SignerCerts = _shareVariables.SignerCerts.OrderByDescending(x => CheckValidCertificate(x)).ThenBy(x => x.Subject).ThenByDescending(x => x.NotAfter).ToList();
            }
        }


        /// <summary>
        /// Runs from a switch click after the first render, when the captured element references
        /// exist. It reads both checkboxes through the page's "isChecked" JavaScript function and
        /// then rebuilds the list synchronously.
        /// </summary>
        private async Task GetSignerCertificates()
        {
            var tokenOnly = await _js.InvokeAsync<bool>("isChecked", chkTokenOnly);
            var validOnly = await _js.InvokeAsync<bool>("isChecked", chkCertValid);

            GetSignerCertificates(tokenOnly, validOnly);
        }

        private string GetValidCertificateStyle(X509Certificate2 cert)
        {
            return CheckValidCertificate(cert) ? "text-bg-success" : "text-bg-warning";
        }

        /// <summary>
        /// Stores the choice in the shared state before calling JavaScript to collapse the section,
        /// so the selection is kept even if that call fails.
        /// </summary>
        private async Task SelectSignerCertificate(X509Certificate2 cert)
        {
            _shareVariables.SignerCert = cert;

            await _js.InvokeVoidAsync("btnAccordianSignerCertificateCollapse");
        }

        /// <summary>
        /// Assigned by the reference-capture callbacks in RenderFilterSwitch during rendering; used
        /// only as arguments to the JavaScript "isChecked" calls.
        /// </summary>
        private ElementReference chkCertValid;
        private ElementReference chkTokenOnly;
    }
}
