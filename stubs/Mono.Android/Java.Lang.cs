// Stand-in for Mono.Android's Java.Lang types (Object, Throwable, Exception, Class, Math, ICharSequence) as the project's Android code uses them.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        readonly string text; // the string this object wraps, when made by the conversion from string

        public Object() { }

        Object(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Always zero here; in Mono.Android this is the JNI reference to the object's Java peer.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty here, while Mono.Android's releases the Java peer's reference.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        public static explicit operator Object(string value) => value == null ? null : new Object(value);

        public override string ToString() => text ?? base.ToString();
    }

    public interface ICharSequence : IJavaObject
    {
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    // A Java class object; here it names a .NET type.
    public sealed class Class : Object
    {
        Class(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        public string Name => Type.FullName;

        public static Class FromType(Type type) => new Class(type ?? throw new ArgumentNullException(nameof(type)));

        public override string ToString() => "class " + Name;
    }

    public static class Math
    {
        public static int Min(int a, int b) => a <= b ? a : b;
    }
}
