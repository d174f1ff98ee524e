using System;

namespace NorroTec.Core.Enum
{
    /// <summary>
    /// Push tag letters in order: N, D, T, A, Z.
    /// </summary>
    public enum TypeNotification
    {
        new_content = 1,
        corporative_discussions = 2,
        training = 3,
        evaluate_me = 4,
        questionnaire = 5
    }
}
