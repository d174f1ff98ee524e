/*
 * Declares a lookup of the types that pass a predicate, given a directory.
 */
using System;
using System.Collections.Generic;

namespace NorroTec.Core.Interfaces
{
    public interface IGetTypes
    {
        List<Type> GetTypes(Func<Type, bool> fn, string dir);

    }
}
