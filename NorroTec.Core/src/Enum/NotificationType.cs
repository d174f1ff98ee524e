using System;

namespace NorroTec.Core.Enum
{
    /// <summary>
    /// Values returned by Utility.GetNotificationType (TypeNotification), as int constants so they
    /// can be switch cases on that int.
    /// </summary>
    public static class NotificationType
    {
        public const int Announcement = (int)TypeNotification.new_content;
        public const int Content = (int)TypeNotification.corporative_discussions;
        public const int Tag = (int)TypeNotification.training;
        public const int Assessment = (int)TypeNotification.evaluate_me;
        public const int CustomNotification = (int)TypeNotification.questionnaire;
    }
}
