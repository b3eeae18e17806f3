// Stand-in for the mod loader's config system, written only for what the add-on and its example host call.
using System;
using System.Linq;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);

        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min;
        private readonly T _max;

        public AcceptableValueRange(T min, T max)
        {
            _min = min;
            _max = max;
        }

        public override object Clamp(object value)
        {
            return _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;
        }

        public override string ToDescriptionString()
        {
            return "# Acceptable value range: From " + _min + " to " + _max;
        }
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        private readonly T[] _values;

        public AcceptableValueList(params T[] acceptableValues)
        {
            _values = acceptableValues;
        }

        /// A value outside the list falls back to the list's first one.
        public override object Clamp(object value)
        {
            return value is T t && _values.Contains(t) ? value : _values[0];
        }

        public override string ToDescriptionString()
        {
            return "# Acceptable values: " + string.Join(", ", _values);
        }
    }
}
