// Stand-in for the MeMo library (Dk.Digst.Digital.Post.Memolib.Util), written from the project's callers.
using System;

namespace Dk.Digst.Digital.Post.Memolib.Util
{
    /// <summary>A value that may be absent.</summary>
    public sealed class Optional<T>
    {
        private readonly T value;
        private readonly bool present;

        private Optional(T value, bool present)
        {
            this.value = value;
            this.present = present;
        }

        public static Optional<T> Of(T value) => new Optional<T>(value, true);

        public static Optional<T> Empty() => new Optional<T>(default, false);

        public bool IsPresent() => present;

        public T Get()
        {
            if (!present) throw new InvalidOperationException("No value present");
            return value;
        }
    }
}
