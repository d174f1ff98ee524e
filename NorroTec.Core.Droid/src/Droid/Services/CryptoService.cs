/*
 * Encrypts and decrypts strings with Rijndael and PKCS7 padding, passing ciphertext as base64
 * text. Both methods derive the same 16-byte key and IV as MD5 hashes of the two fixed strings.
 * Only text encrypted here therefore round-trips through DecryptData.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using NorroTec.Core.Droid.Services;
using NorroTec.Core.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(CryptoService))]
namespace NorroTec.Core.Droid.Services
{
    public class CryptoService : ICrypto
    {
        string CryptIV
        {
            get
            {
                return "CRYPT_IV_PLACEHOLDER";
            }
        }

        string CryptKey
        {
            get
            {
                return "CRYPT_KEY_PLACEHOLDER";
            }
        }

        #region ICrypto implementation
        public string EncryptData(string data)
        {
            var bytesToCrypt = Encoding.UTF8.GetBytes(data);
            MD5CryptoServiceProvider md5CryptoService = new MD5CryptoServiceProvider();
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.Padding = PaddingMode.PKCS7;
            // MD5 yields 16 bytes, which matches the 128-bit default block size for the IV and
            // gives a 128-bit key.
            rijndaelCipher.IV = md5CryptoService.ComputeHash(Encoding.ASCII.GetBytes(CryptIV));
            rijndaelCipher.Key = md5CryptoService.ComputeHash(Encoding.ASCII.GetBytes(CryptKey));

            var encryptor = rijndaelCipher.CreateEncryptor();
            // PKCS7 always adds padding: 5 UTF-8 bytes become one 16-byte block, which is 24
            // base64 characters, and exactly 16 bytes become 32.
            var randomBytes = encryptor.TransformFinalBlock(bytesToCrypt, 0, bytesToCrypt.Length);
            return Convert.ToBase64String(randomBytes);
        }

        public string DecryptData(string data)
        {
            // Text that is not base64 throws FormatException here. A wrong key, altered data or
            // bad padding surfaces as CryptographicException from TransformFinalBlock.
            byte[] encyptedByte = Convert.FromBase64String(data);
            MD5CryptoServiceProvider md5CryptoService = new MD5CryptoServiceProvider();
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.Padding = PaddingMode.PKCS7;
            rijndaelCipher.IV = md5CryptoService.ComputeHash(Encoding.ASCII.GetBytes(CryptIV));
            rijndaelCipher.Key = md5CryptoService.ComputeHash(Encoding.ASCII.GetBytes(CryptKey));

            var decryptor = rijndaelCipher.CreateDecryptor();
            var bytesDecryptor = decryptor.TransformFinalBlock(encyptedByte, 0, encyptedByte.Length);
            return Encoding.UTF8.GetString(bytesDecryptor);
        }
        #endregion
    }
}
