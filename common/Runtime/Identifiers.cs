using System;
using System.Threading;

namespace Brivizo
{
    /// <summary>
    /// A numeric identifier handed out by an <see cref="IDGenerator"/>. Plain data, so it can be copied to
    /// unmanaged memory.
    /// </summary>
    public readonly struct IncrementalID : IEquatable<IncrementalID>
    {
        /// <summary>
        /// Wraps a value.
        /// </summary>
        public IncrementalID(long value)
        {
            Value = value;
        }

        /// <summary>
        /// The number.
        /// </summary>
        public long Value { get; }

        /// <summary>
        /// The identifier with the given number.
        /// </summary>
        public static implicit operator IncrementalID(long value)
        {
            return new IncrementalID(value);
        }

        /// <inheritdoc/>
        public bool Equals(IncrementalID other)
        {
            return Value == other.Value;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is IncrementalID other && Equals(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>True if both have the same number.</summary>
        public static bool operator ==(IncrementalID a, IncrementalID b) => a.Value == b.Value;

        /// <summary>True if the numbers differ.</summary>
        public static bool operator !=(IncrementalID a, IncrementalID b) => a.Value != b.Value;

        /// <summary>
        /// The number.
        /// </summary>
        public override string ToString()
        {
            return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Hands out increasing identifiers, starting at 1; safe to use from several threads.
    /// </summary>
    public class IDGenerator
    {
        long last;

        /// <summary>
        /// The next identifier.
        /// </summary>
        public IncrementalID GetID()
        {
            return new IncrementalID(Interlocked.Increment(ref last));
        }
    }

    /// <summary>
    /// A delegate together with the object it was registered for.
    /// </summary>
    public class DelegateWrapper<T> where T : Delegate
    {
        /// <summary>
        /// Wraps the delegate.
        /// </summary>
        public DelegateWrapper(T @delegate, object target)
        {
            Delegate = @delegate;
            Target = target;
        }

        /// <summary>
        /// The delegate.
        /// </summary>
        public T Delegate { get; }

        /// <summary>
        /// The object the delegate was registered for.
        /// </summary>
        public object Target { get; }
    }

    /// <summary>
    /// An enum value that converts implicitly from the enum.
    /// </summary>
    public readonly struct ImplicitEnum<T> where T : struct, Enum
    {
        /// <summary>
        /// Wraps a value.
        /// </summary>
        public ImplicitEnum(T value)
        {
            Value = value;
        }

        /// <summary>
        /// The enum value.
        /// </summary>
        public T Value { get; }

        /// <summary>
        /// Wraps the value.
        /// </summary>
        public static implicit operator ImplicitEnum<T>(T value)
        {
            return new ImplicitEnum<T>(value);
        }

        /// <summary>
        /// The value's name.
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }
    }

    /// <summary>
    /// A point in time in UTC.
    /// </summary>
    public readonly struct UtcDate
    {
        readonly DateTime date;

        /// <summary>
        /// The given time, converted to UTC.
        /// </summary>
        public UtcDate(DateTime date)
        {
            this.date = date.ToUniversalTime();
        }

        /// <summary>
        /// The time as a UTC DateTime.
        /// </summary>
        public static explicit operator DateTime(UtcDate date)
        {
            return date.date;
        }

        /// <summary>
        /// The time in HTTP-date form, e.g. "Sun, 06 Nov 1994 08:49:37 GMT".
        /// </summary>
        public override string ToString()
        {
            return date.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
