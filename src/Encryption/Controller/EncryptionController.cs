using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Encryption.Controller;

public static class EncryptionController
{
    /// <summary>
    /// The data holds a 16-byte IV followed by AES-256-CBC (PKCS7) ciphertext; the key is the
    /// Base64 PassKey.
    /// </summary>
    public static byte[] Decrypt(byte[] data, string passKey)
    {
        using var aes = Aes.Create();
        aes.Key = Convert.FromBase64String(passKey);
        return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
    }

    /// <summary>
    /// Signs the data as CMS SignedCms (content attached) with the signer, then envelopes the
    /// signed bytes as CMS EnvelopedCms for the recipient.
    /// </summary>
    public static byte[] EncryptAndSign(byte[] data, X509Certificate2 signer, X509Certificate2 recipient)
    {
        var signedCms = new SignedCms(new ContentInfo(data), false);
        signedCms.ComputeSignature(new CmsSigner(signer));
        var envelopedCms = new EnvelopedCms(new ContentInfo(signedCms.Encode()));
        envelopedCms.Encrypt(new CmsRecipient(recipient));
        return envelopedCms.Encode();
    }
}
