// Stand-in for Java.Lang (Mono.Android): the peer base Object, Throwable and its exceptions, and the few boxed types the code calls.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        object _boxed;
        internal bool Disposed { get; private set; }
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { }
        private protected Object(object boxed) { _boxed = boxed; }
        public void Dispose() { if (Disposed) return; Dispose(true); Disposed = true; GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
        public override string ToString() => _boxed?.ToString() ?? base.ToString();
        public override bool Equals(object o) => _boxed != null ? o is Object j && _boxed.Equals(j._boxed) : base.Equals(o);
        public override int GetHashCode() => _boxed?.GetHashCode() ?? base.GetHashCode();
        /// <summary>
        /// These conversions keep the value inside a plain Object, so a test such as "is
        /// Java.Lang.Integer" fails here. Mono.Android's conversions create Integer, Long, Boolean
        /// and String peers.
        /// </summary>
        public static implicit operator Object(int v) => new Object { _boxed = v };
        public static implicit operator Object(long v) => new Object { _boxed = v };
        public static implicit operator Object(bool v) => new Object { _boxed = v };
        public static implicit operator Object(string v) => v == null ? null : new Object { _boxed = v };
        public static explicit operator int(Object o) => Convert.ToInt32(o._boxed);
        public static explicit operator long(Object o) => Convert.ToInt64(o._boxed);
        public static explicit operator string(Object o) => o?.ToString();
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message, System.Exception cause = null) : base(message, cause) { }
        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.Message, e);
    }

    public class Exception : Throwable { public Exception(string message, System.Exception cause = null) : base(message, cause) { } }
    public class RuntimeException : Exception { public RuntimeException(string message, System.Exception cause = null) : base(message, cause) { } }
    public class IllegalStateException : RuntimeException { public IllegalStateException(string message) : base(message) { } }
    public class IllegalArgumentException : RuntimeException { public IllegalArgumentException(string message) : base(message) { } }

    public sealed class Boolean : Object
    {
        readonly bool _value;
        public Boolean(bool value) : base(value) { _value = value; }
        public static Boolean True { get; } = new Boolean(true);
        public static Boolean False { get; } = new Boolean(false);
        public bool BooleanValue() => _value;
        public static implicit operator Boolean(bool value) => value ? True : False;
        public static explicit operator bool(Boolean value) => value._value;
    }

    public sealed class Integer : Object
    {
        readonly int _value;
        public Integer(int value) : base(value) { _value = value; }
        public int IntValue() => _value;
    }

    public sealed class Long : Object
    {
        /// <summary>
        /// Bad input throws .NET's FormatException or OverflowException here, not Java's
        /// NumberFormatException.
        /// </summary>
        public static long ParseLong(string s) => long.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
    }
}
