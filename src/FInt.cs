using System;

// Deterministic fixed point for the lockstep: the same inputs give the same bits on every machine.
// 16 fractional bits on a long; products and quotients go through 128 bits so they don't overflow.
public struct FInt : IEquatable<FInt>, IComparable<FInt>
{
    private const int SHIFT = 16;
    private const long ONE = 1L << SHIFT;

    /// <summary>
    /// The stored bits are the real value times 65536, so 1.5 is held as 98304.
    /// </summary>
    public long RawValue;

    /// <summary>
    /// Whole numbers shift left 16 with no rounding, and the int is widened to long first, so 3
    /// becomes 196608.
    /// </summary>
    public static FInt Create(int value) { return FromRaw((long)value << SHIFT); }
    public static FInt Create(long value) { return FromRaw(value << SHIFT); }
    public static FInt Create(float value) { return Create((double)value); }
    /// <summary>
    /// Rounds half away from zero once, so 0.1 becomes 6554 raw and 0.02 becomes 1311 raw (from
    /// 1310.72), slightly above the decimal value.
    /// </summary>
    public static FInt Create(double value) { return FromRaw((long)Math.Round(value * ONE, MidpointRounding.AwayFromZero)); }

    private static FInt FromRaw(long raw) { FInt f; f.RawValue = raw; return f; }

    public static readonly FInt _0 = Create(0);
    public static readonly FInt _1 = Create(1);
    public static readonly FInt _2 = Create(2);
    public static readonly FInt _4 = Create(4);
    public static readonly FInt _6 = Create(6);
    public static readonly FInt _7 = Create(7);
    public static readonly FInt _10 = Create(10);
    public static readonly FInt _18 = Create(18);
    public static readonly FInt _21 = Create(21);
    public static readonly FInt _23 = Create(23);
    public static readonly FInt _30 = Create(30);
    public static readonly FInt _31 = Create(31);
    public static readonly FInt _46 = Create(46);
    public static readonly FInt _65 = Create(65);
    public static readonly FInt _330 = Create(330);
    public static readonly FInt _360 = Create(360);
    public static readonly FInt _1000 = Create(1000);
    public static readonly FInt _0p05 = Create(0.05);
    public static readonly FInt _0p1 = Create(0.1);
    public static readonly FInt _0p2 = Create(0.2);
    public static readonly FInt _0p5 = Create(0.5);
    public static readonly FInt _0p75 = Create(0.75);
    public static readonly FInt _1p25 = Create(1.25);
    public static readonly FInt _1p5 = Create(1.5);

    // One FixedUpdate of game time
    public static readonly FInt TIME_STEP = Create(0.02);

    public static FInt operator +(FInt a, FInt b) { return FromRaw(a.RawValue + b.RawValue); }
    public static FInt operator -(FInt a, FInt b) { return FromRaw(a.RawValue - b.RawValue); }
    public static FInt operator -(FInt a) { return FromRaw(-a.RawValue); }
    /// <summary>
    /// The 128-bit product is shifted right 16 to drop the doubled scale, and the shift floors: 1.5
    /// * 2 is 98304 * 131072 &gt;&gt; 16 = 196608, exactly 3.
    /// </summary>
    public static FInt operator *(FInt a, FInt b) { return FromRaw((long)(((Int128)a.RawValue * b.RawValue) >> SHIFT)); }
    /// <summary>
    /// There is no rescaling here, since the int factor carries no fractional bits.
    /// </summary>
    public static FInt operator *(FInt a, int b) { return FromRaw(a.RawValue * b); }
    /// <summary>
    /// The dividend is shifted up 16 in 128 bits to keep the scale, and integer division truncates
    /// toward zero, so 1/3 gives 4294967296 / 196608 = 21845 raw.
    /// </summary>
    public static FInt operator /(FInt a, FInt b) { return FromRaw((long)(((Int128)a.RawValue << SHIFT) / b.RawValue)); }

    /// <summary>
    /// Comparisons use only the raw bits, so two values are equal only when their stored integers
    /// are identical.
    /// </summary>
    public static bool operator ==(FInt a, FInt b) { return a.RawValue == b.RawValue; }
    public static bool operator !=(FInt a, FInt b) { return a.RawValue != b.RawValue; }
    public static bool operator <(FInt a, FInt b) { return a.RawValue < b.RawValue; }
    public static bool operator >(FInt a, FInt b) { return a.RawValue > b.RawValue; }
    public static bool operator <=(FInt a, FInt b) { return a.RawValue <= b.RawValue; }
    public static bool operator >=(FInt a, FInt b) { return a.RawValue >= b.RawValue; }

    public bool Equals(FInt other) { return RawValue == other.RawValue; }
    public override bool Equals(object obj) { return obj is FInt other && Equals(other); }
    public override int GetHashCode() { return RawValue.GetHashCode(); }
    public int CompareTo(FInt other) { return RawValue.CompareTo(other.RawValue); }

    // Whole part, rounded down
    public int ToInt() { return (int)(RawValue >> SHIFT); }
    public double ToDouble() { return (double)RawValue / ONE; }
    /// <summary>
    /// Uses the invariant culture and at most four decimals, so 1311 raw prints as 0.02.
    /// </summary>
    public override string ToString() { return ToDouble().ToString("0.####", System.Globalization.CultureInfo.InvariantCulture); }
}
