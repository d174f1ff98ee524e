using System;

namespace NorroTec.Core.Base
{
    /// <summary>
    /// Named layout numbers (margins, spacing, sizes, tap count).
    /// </summary>
    public static class ValuesProvider
    {
        /// <summary>
        /// These are consts, so callers compile the values in. Changing one needs the calling
        /// assemblies rebuilt.
        /// </summary>
        public const int ValueZero = 0;
        public const int ValueOne = 1;
        public const int ValueFive = 5;
        public const int ValueTen = 10;
        public const int ValueFifteen = 15;
        public const int ValueEighteen = 18;
        public const int ValueTwenty = 20;
        public const int ValueSixty = 60;
        public const int ValueOneHundred = 100;
    }
}
