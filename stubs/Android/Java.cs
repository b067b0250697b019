// Stand-in for Mono.Android's Java.Lang: the base object, char sequences, classes of spans, exceptions.
using System;

namespace Java.Lang
{
    public class Object { }

    public interface ICharSequence { }

    public class Class : Object
    {
        public Type Type { get; private set; }
        public static Class FromType(Type type) => new Class { Type = type };
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class SuppressWarningsAttribute : Attribute { }
}
