/*
 * Downloads the BOT certificate from the settings' internet URL, which is read again on each use
 * of Url.
 */
using ZENBERA.Tools.Encryption.Data.Interfaces;
using ZENBERA.Tools.Encryption.Libraries.Interfaces;

namespace ZENBERA.Tools.Encryption.Libraries;

public class DaInternetManager(ConfigVariables _configs) : DaManager, IDaInternetManager
{
    protected override string Url => _configs.Settings.BotCertificate.InternetUrl;
}
