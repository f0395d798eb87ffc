/*
 * Runs the file step of either page: on a click it checks that the session holds what the chosen
 * operation needs, asks the picker for files and, for each file, either decrypts it with the
 * PassKey or signs and envelopes it for the BOT certificate, writing the output beside the input.
 * The blocking message and the per-file results are kept in fields for the markup to show.
 */
using Encryption.Controller;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Storage;
using Serilog;
using ZENBERA.Tools.Encryption.Data.Interfaces;

namespace ZENBERA.Tools.Encryption.Components.Layout;

public partial class ProcessFiles
{
    [Inject] private ShareVariables _shareVariables { get; set; }
    [Inject] private IFilePicker _filePicker { get; set; }

    [Parameter] public string Type { get; set; }

    private string message = null;
    private List<(string File, string Output, string Error)> results = new();

    private async Task SelectFiles()
    {
        // Clearing first means a blocked or cancelled run shows no results left from an earlier
        // one.
        results.Clear();
        // Decrypting needs the PassKey by PassKey's own rule; encrypting and signing needs a signer.
        if (Type == "Decrypt")
            message = !string.IsNullOrEmpty(_shareVariables.PassKey) && _shareVariables.PassKey.Length >= 44 ? null : "Please enter PassKey.";
        else
            message = _shareVariables.SignerCert != null ? null : "Please select signer certificate.";
        // A non-null message stops the run before the picker is asked for anything.
        if (message != null)
            return;

        var files = await _filePicker.PickMultipleAsync();
        // A cancelled pick can give null, which is treated here as no files.
        foreach (var file in files ?? [])
        {
            // Each file gets its own result, so one failure does not stop the others.
            try
            {
                var input = File.ReadAllBytes(file.FullPath);
                string output;
                if (Type == "Decrypt")
                {
                    // Drops only the last extension, so report.csv.enc becomes report.csv.
                    output = Path.ChangeExtension(file.FullPath, null);
                    File.WriteAllBytes(output, EncryptionController.Decrypt(input, _shareVariables.PassKey));
                }
                else
                {
                    output = file.FullPath + ".p7m";
                    File.WriteAllBytes(output, EncryptionController.EncryptAndSign(input, _shareVariables.SignerCert, _shareVariables.BotCert));
                }
                Log.Information("{type} {file} to {output}", Type, file.FullPath, output);
                results.Add((file.FullPath, output, null));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fail to {type} {file}", Type, file.FullPath);
                // Any failing step, such as a wrong key failing its padding check, leaves that
                // file with its error message and no output path.
                results.Add((file.FullPath, null, ex.Message));
            }
        }
    }
}
