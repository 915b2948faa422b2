using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PHPCryptography;
using Xunit;

namespace GarvaTix.Tests
{
    // Формы, которые читает PHP на сервере
    public class CryptographyTests
    {
        [Fact]
        public async Task AesIsCbcPkcs7Base64()
        {
            var aes = new AEStoPHPCryptography();
            await aes.GenerateRandomKeys();
            Assert.Equal(32, aes.EncryptionKey.Length);
            Assert.Equal(16, aes.EncryptionIV.Length);

            string cipher = await aes.Encrypt("Пароль: 12345");
            // Platform AES in CBC mode with its default PKCS7 padding opens the whole decoded
            // Base64, so no IV is prepended to the ciphertext.
            using var check = Aes.Create();
            check.Key = aes.EncryptionKey;
            Assert.Equal("Пароль: 12345", Encoding.UTF8.GetString(check.DecryptCbc(Convert.FromBase64String(cipher), aes.EncryptionIV)));
            // Non-string values are encrypted as their text.
            Assert.Equal("42", await aes.Decrypt(await aes.Encrypt(42)));
        }

        [Fact]
        public void RsaWrapsWithCertificatePublicKeyPkcs1()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=GarvaTix", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var cert = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));

            var rsa = new RSAtoPHPCryptography();
            // Only the PEM certificate is given. The private key stays here to prove the secret
            // opens with PKCS#1 v1.5 padding.
            rsa.LoadCertificateFromString(cert.ExportCertificatePem());
            byte[] secret = RandomNumberGenerator.GetBytes(32);
            Assert.Equal(secret, key.Decrypt(rsa.Encrypt(secret), RSAEncryptionPadding.Pkcs1));
        }
    }
}
