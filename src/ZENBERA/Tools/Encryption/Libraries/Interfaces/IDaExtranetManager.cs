/*
 * Service contract that DaExtranetManager fills; Program registers it as a singleton.
 */
namespace ZENBERA.Tools.Encryption.Libraries.Interfaces;

public interface IDaExtranetManager
{
    bool DownloadBotCertificate(string path);
}
