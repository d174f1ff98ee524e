/*
 * Login pendencies numbered from ChangePassword = 0 to ConfirmAccountData = 3.
 */
namespace NorroTec.Core.Enum
{
    public enum TypeLoginPends
    {
        ChangePassword,
        SMSAgreement,
        SYSAgreement,
        ConfirmAccountData,
    }
}
