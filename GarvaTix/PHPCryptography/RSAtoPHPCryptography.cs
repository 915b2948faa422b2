using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PHPCryptography
{
    /// <summary>
    /// RSA открытым ключом сертификата, PKCS#1 v1.5: то, что читает openssl_private_decrypt в PHP
    /// </summary>
    public class RSAtoPHPCryptography
    {
        RSA publicKey;

        public void LoadCertificateFromString(string certificate)
        {
            publicKey = X509Certificate2.CreateFromPem(certificate).GetRSAPublicKey();
        }

        public byte[] Encrypt(byte[] data)
        {
            return publicKey.Encrypt(data, RSAEncryptionPadding.Pkcs1);
        }
    }
}
