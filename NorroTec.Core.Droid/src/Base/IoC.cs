using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace NorroTec.Core.Base
{
    /// <summary>
    /// Класс для расчета IoC 
    /// </summary>
    public class IoC
    {
        /// <summary>
        /// Вернуть список всех наследных типов от расчетной/загружаемой сборки/dll
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static List<Type> GetDerivedTypesOf(Type t)
        {
            // The no-directory overloads pass the app physical path, but the Android lookup below
            // ignores the directory argument.
            return GetDerivedTypesOf(t, getCurrentDomainDirectory());
        }

        /// <summary>
        /// Вернуть список всех наследных типов от расчетной/загружаемой сборки/dll
        /// </summary>
        /// <param name="t">Тип от которого наследуется тип</param>
        /// <param name="dir">Dir загружаемой dll</param>
        /// <returns></returns>
        public static List<Type> GetDerivedTypesOf(Type t, string dir)
        {
            // IsSubclassOf matches any class that derives from t, directly or indirectly, but
            // never t itself.
            return getTypes(x => x.IsSubclassOf(t), dir);
        }

        /// <summary>
        /// Вернуть список всех типов имплементирующего определенный интерфейс
        /// </summary>
        /// <param name="t">Тип интерфейса</param>
        /// <returns></returns>
        public static List<Type> GetTypesOfInterface(Type t)
        {
            return GetTypesOfInterface(t, getCurrentDomainDirectory());
        }

        /// <summary>
        /// Вернуть список всех типов имплементирующего определенный интерфейс
        /// </summary>
        /// <param name="t">Тип интерфейса</param>
        /// <param name="dir">Dir загружаемой dll</param>
        /// <returns></returns>
        public static List<Type> GetTypesOfInterface(Type t, string dir)
        {
            // Only an exact interface match counts; a generic interface definition won't match its
            // constructed forms.
            return getTypes(x => x.GetInterfaces().Any(y => y == t), dir);
        }

        /// <summary>
        /// Получить имя текущей директории /appDir
        /// </summary>
        /// <returns></returns>
        static string getCurrentDomainDirectory()
        {
            return IOHelper.GetAppPhysicalPath;
        }

        /// <summary>
        /// Вернуть типы по условию и загружаемой dll
        /// </summary>
        /// <param name="fn">Выражение</param>
        /// <param name="dir">Путь к dll</param>
        /// <returns></returns>
        static List<Type> getTypes(Func<Type, bool> fn, string dir)
        {
            return getTypes_Android(fn, dir);
        }

        /// <summary>
        /// Вернуть типы по условию и загружаемой dll
        /// </summary>
        /// <param name="fn">Выражение</param>
        /// <param name="dir">Путь к dll</param>
        /// <returns></returns>
        static List<Type> getTypes_Android(Func<Type, bool> fn, string dir)
        {
            // An empty list is returned only if no type in the loaded assembly matches fn.
            var result = new List<Type>();
            try
            {
                var p = Android.App.Application.Context.ApplicationInfo.PackageName;
                // Types are always searched in this one fixed assembly, whatever dir holds, so
                // platform classes must live there.
                var asm = Assembly.Load("NorroTec.Droid.dll");
                // GetTypes throws ReflectionTypeLoadException if any type in the assembly fails to
                // load, so one bad type fails the whole lookup.
                result.AddRange(asm.GetTypes().Where(fn));
            }
            catch (ReflectionTypeLoadException ex)
            {
                throw (ex);
            }
            return result;
        }

        /// <summary>
        /// Вернуть типы по условию и загружаемой dll
        /// </summary>
        /// <param name="fn">Выражение</param>
        /// <param name="dir">Путь к dll</param>
        /// <returns></returns>
        static List<Type> getTypes_iOS(Func<Type, bool> fn, string dir)
        {
            // This path always yields an empty list; getTypes never calls it.
            var result = new List<Type>();
            return result;
        }
    }
}
