/*
 * Bound from configuration in Program; the keys Settings:BotCertificate:Path, InternetUrl and
 * ExtranetUrl fill the nested classes, as TestHost shows.
 */
namespace ZENBERA.Tools.Encryption.Data.Interfaces;

/// <summary>
/// The settings of appsettings.json.
/// </summary>
public class ConfigVariables
{
    public SettingsVariables Settings { get; set; }

    public class SettingsVariables
    {
        public BotCertificateVariables BotCertificate { get; set; }
    }

    public class BotCertificateVariables
    {
        public string Path { get; set; }
        public string InternetUrl { get; set; }
        public string ExtranetUrl { get; set; }
    }
}
