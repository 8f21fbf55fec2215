// Stand-in for the game's fixed-point maths: Fix and Vec2 do real arithmetic on a double inside.
using System;

namespace BoplFixedMath
{
    public struct Fix
    {
        private readonly double _value;
        private Fix(double value) { _value = value; }

        public static readonly Fix Zero = new Fix(0d);
        public static readonly Fix One = new Fix(1d);

        public static explicit operator Fix(long value) => new Fix(value);
        public static explicit operator Fix(double value) => new Fix(value);
        public static explicit operator double(Fix value) => value._value;
        public static explicit operator float(Fix value) => (float)value._value;

        public static Fix Abs(Fix value) => new Fix(Math.Abs(value._value));
        public static Fix Sqrt(Fix value) => new Fix(Math.Sqrt(value._value));

        public static Fix operator +(Fix a, Fix b) => new Fix(a._value + b._value);
        public static Fix operator -(Fix a, Fix b) => new Fix(a._value - b._value);
        public static Fix operator -(Fix a) => new Fix(-a._value);
        public static Fix operator *(Fix a, Fix b) => new Fix(a._value * b._value);
        public static Fix operator /(Fix a, Fix b) => new Fix(a._value / b._value);
        public static bool operator <(Fix a, Fix b) => a._value < b._value;
        public static bool operator >(Fix a, Fix b) => a._value > b._value;
        public static bool operator <=(Fix a, Fix b) => a._value <= b._value;
        public static bool operator >=(Fix a, Fix b) => a._value >= b._value;
        public static bool operator ==(Fix a, Fix b) => a._value == b._value;
        public static bool operator !=(Fix a, Fix b) => a._value != b._value;

        public override bool Equals(object obj) => obj is Fix other && other._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
    }

    public struct Vec2
    {
        public Fix x;
        public Fix y;

        public Vec2(Fix x, Fix y) { this.x = x; this.y = y; }

        public static Vec2 zero => new Vec2(Fix.Zero, Fix.Zero);
        public static Vec2 up => new Vec2(Fix.Zero, Fix.One);
        public static Vec2 down => new Vec2(Fix.Zero, -Fix.One);

        public static Fix Dot(Vec2 a, Vec2 b) => a.x * b.x + a.y * b.y;
        public static Fix SqrMagnitude(Vec2 v) => Dot(v, v);
        public static Fix Magnitude(Vec2 v) => Fix.Sqrt(SqrMagnitude(v));

        // The unit vector along v, or zero for a zero vector.
        public static Vec2 NormalizedSafe(Vec2 v)
        {
            Fix length = Magnitude(v);
            return length == Fix.Zero ? zero : v / length;
        }

        public static Vec2 operator +(Vec2 a, Vec2 b) => new Vec2(a.x + b.x, a.y + b.y);
        public static Vec2 operator -(Vec2 a, Vec2 b) => new Vec2(a.x - b.x, a.y - b.y);
        public static Vec2 operator -(Vec2 a) => new Vec2(-a.x, -a.y);
        public static Vec2 operator *(Vec2 a, Fix d) => new Vec2(a.x * d, a.y * d);
        public static Vec2 operator /(Vec2 a, Fix d) => new Vec2(a.x / d, a.y / d);

        public override string ToString() => $"({x}, {y})";
    }
}
