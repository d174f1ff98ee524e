/*
 * Contract for turning a string into its encrypted form and back again.
 */
namespace NorroTec.Core.Interfaces
{
  public  interface ICrypto
    {
        string EncryptData(string data);
        string DecryptData(string data);
    }
}
