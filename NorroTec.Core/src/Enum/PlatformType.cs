using System;

namespace NorroTec.Core.Enum
{
    /// <summary>
    /// Platform id sent to the server; Android and iOS match TypePlatform.
    /// </summary>
    public enum PlatformType
    {
        Undefined = 0,
        Android = 1,
        iOS = 2
    }
}
