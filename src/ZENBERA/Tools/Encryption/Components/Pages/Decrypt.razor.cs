/*
 * Routes /decrypt to a page that renders a PassKey component, a line break, then a ProcessFiles
 * component passed Type "Decrypt".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Maui.Storage;
using Serilog;
using Encryption.Controller;
using ZENBERA.Tools.Encryption.Components.Layout;

namespace ZENBERA.Tools.Encryption.Components.Pages;

[Route("/decrypt")]
public class Decrypt : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are constant literals in increasing order, so Blazor's diffing can
        // match each frame across renders.
        builder.OpenComponent<PassKey>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\r\n\r\n<br>\r\n\r\n");
        builder.OpenComponent<ProcessFiles>(2);
        builder.AddComponentParameter(3, "Type", "Decrypt");
        builder.CloseComponent();
    }
}
