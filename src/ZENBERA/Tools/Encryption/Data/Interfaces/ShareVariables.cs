using System.Security.Cryptography.X509Certificates;

namespace ZENBERA.Tools.Encryption.Data.Interfaces;

/// <summary>
/// State shared by the components of one user session: the PassKey, the BOT public certificate
/// and the signer certificates.
/// </summary>
public class ShareVariables
{
    public string PassKey { get; set; }
    public X509Certificate2 BotCert { get; set; }
    public X509Certificate2 SignerCert { get; set; }
    public List<X509Certificate2> SignerCerts { get; set; }
}
