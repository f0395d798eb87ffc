/*
 * Buffers a pass key typed into an input and copies it into the injected shared variables only
 * when the user continues, then calls a JavaScript function to collapse the panel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using ZENBERA.Tools.Encryption.Data.Interfaces;
using static ZENBERA.Tools.Encryption.Components.Layout.MainLayout;

namespace ZENBERA.Tools.Encryption.Components.Layout;

public partial class PassKey
{
    [Inject] private ShareVariables _shareVariables { get; set; }
    [Inject] private IJSRuntime _js { get; set; }
    
    private string tmpPassKey = null;
    
    protected override void OnInitialized() {
        // Clears any earlier key on initialization, so the shared value stays null until continue
        // is pressed.
        _shareVariables.PassKey = null;
    }
    
    private void OnInputTxtPassKeyEvent(ChangeEventArgs e)
    {
        // A missing event or value stores null.
        tmpPassKey = e?.Value?.ToString();
    }
    
    private async Task ContinuePassKey()
    {
        _shareVariables.PassKey = tmpPassKey;
        await _js.InvokeVoidAsync("btnAccordianPassKeyCollapse");
    }
}
