/*
 * Page at /encryptandsign that stacks the certificate step above the file step and passes both the
 * Type "EncryptAndSign", which sends ProcessFiles down its signing branch.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ZENBERA.Tools.Encryption.Components.Layout;

namespace ZENBERA.Tools.Encryption.Components.Pages;

[Route("/encryptandsign")]
public class EncryptAndSign : ComponentBase
{
    /// <summary>
    /// Sequence numbers 0 to 4 are fixed positions that Blazor's diff matches between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ProcessCertificates>(0);
        builder.AddComponentParameter(1, "Type", "EncryptAndSign");
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n\r\n<br>\r\n\r\n");
        builder.OpenComponent<ProcessFiles>(3);
        builder.AddComponentParameter(4, "Type", "EncryptAndSign");
        builder.CloseComponent();
    }
}
