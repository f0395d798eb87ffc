/*
 * Service contract that DaInternetManager fills; Program registers it as a singleton.
 */
namespace ZENBERA.Tools.Encryption.Libraries.Interfaces;

public interface IDaInternetManager
{
    bool DownloadBotCertificate(string path);
}
