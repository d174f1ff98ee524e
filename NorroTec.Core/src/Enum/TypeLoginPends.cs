/*
 * Login pendencies, which CheckPendencies builds by parsing the server's numbers 0 to 3.
 */
using System;

namespace NorroTec.Core.Enum
{
    public enum TypeLoginPends
    {
        ChangePassword = 0,
        SMSAgreement = 1,
        SYSAgreement = 2,
        ConfirmAccountData = 3
    }
}
