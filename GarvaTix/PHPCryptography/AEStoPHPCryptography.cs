using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace PHPCryptography
{
    /// <summary>
    /// AES-256-CBC, PKCS7, Base64: форма openssl_encrypt/openssl_decrypt в PHP
    /// </summary>
    public class AEStoPHPCryptography
    {
        public byte[] EncryptionKey { get; set; }
        public byte[] EncryptionIV { get; set; }

        public async Task GenerateRandomKeys()
        {
            EncryptionKey = RandomNumberGenerator.GetBytes(32);
            EncryptionIV = RandomNumberGenerator.GetBytes(16);
            await Task.CompletedTask;
        }

        Aes Create()
        {
            Aes aes = Aes.Create();
            aes.Key = EncryptionKey;
            return aes;
        }

        public async Task<string> Encrypt(string text)
        {
            using Aes aes = Create();
            byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), EncryptionIV, PaddingMode.PKCS7);
            return await Task.FromResult(Convert.ToBase64String(data));
        }

        public async Task<string> Encrypt(int number)
        {
            return await Encrypt(number.ToString());
        }

        public async Task<string> Decrypt(string text)
        {
            using Aes aes = Create();
            byte[] data = aes.DecryptCbc(Convert.FromBase64String(text), EncryptionIV, PaddingMode.PKCS7);
            return await Task.FromResult(Encoding.UTF8.GetString(data));
        }
    }
}
