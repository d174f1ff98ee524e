/*
 * Declares a pair of string-to-string methods for encrypting and decrypting data.
 */
namespace NorroTec.Core.Interfaces
{
    public interface ICrypto
    {

        string EncryptData(string data);

        string DecryptData(string data);

    }
}
