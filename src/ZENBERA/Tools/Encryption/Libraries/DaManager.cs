namespace ZENBERA.Tools.Encryption.Libraries;

/// <summary>
/// Downloads the BOT public certificate from one site; the internet and extranet managers differ
/// only in the URL that they read from the settings.
/// </summary>
public abstract class DaManager
{
    protected abstract string Url { get; }

    /// <summary>
    /// Writes the certificate to <paramref name="path"/>; a failed download throws.
    /// </summary>
    public bool DownloadBotCertificate(string path)
    {
        using var http = new HttpClient();
        File.WriteAllBytes(path, http.GetByteArrayAsync(Url).GetAwaiter().GetResult());
        return true;
    }
}
