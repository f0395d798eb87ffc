/*
 * Downloads the BOT certificate from the settings' extranet URL, which is read again on each use
 * of Url.
 */
using ZENBERA.Tools.Encryption.Data.Interfaces;
using ZENBERA.Tools.Encryption.Libraries.Interfaces;

namespace ZENBERA.Tools.Encryption.Libraries;

public class DaExtranetManager(ConfigVariables _configs) : DaManager, IDaExtranetManager
{
    protected override string Url => _configs.Settings.BotCertificate.ExtranetUrl;
}
