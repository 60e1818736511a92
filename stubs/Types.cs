// Stand-in for the host's API (Soneta.Types): the value types the add-on uses, in memory.
using System;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>A calendar day. Empty is the unset day (default), apart from MinValue.</summary>
    public struct Date : IComparable, IComparable<Date>, IEquatable<Date>
    {
        private readonly DateTime dt;

        public Date(int year, int month, int day) { dt = new DateTime(year, month, day); }
        public Date(DateTime value) { dt = value.Date; }

        public static readonly Date Empty = default;
        public static readonly Date MinValue = new Date(1900, 1, 1);
        public static readonly Date MaxValue = new Date(9999, 12, 31);

        public int Year => dt.Year;
        public int Month => dt.Month;
        public int Day => dt.Day;
        public DayOfWeek DayOfWeek => dt.DayOfWeek;

        public Date AddDays(int days) => new Date(dt.AddDays(days));
        public Date LastDayMonth() => new Date(Year, Month, DateTime.DaysInMonth(Year, Month));

        public int CompareTo(Date other) => dt.CompareTo(other.dt);
        public int CompareTo(object obj) => CompareTo((Date)obj);
        public bool Equals(Date other) => dt == other.dt;
        public override bool Equals(object obj) => obj is Date d && Equals(d);
        public override int GetHashCode() => dt.GetHashCode();

        public static bool operator ==(Date a, Date b) => a.dt == b.dt;
        public static bool operator !=(Date a, Date b) => a.dt != b.dt;
        public static bool operator <(Date a, Date b) => a.dt < b.dt;
        public static bool operator >(Date a, Date b) => a.dt > b.dt;
        public static bool operator <=(Date a, Date b) => a.dt <= b.dt;
        public static bool operator >=(Date a, Date b) => a.dt >= b.dt;

        public string ToString(string format) => dt.ToString(format, CultureInfo.InvariantCulture);
        public override string ToString() => this == Empty ? "(empty)" : ToString("yyyy-MM-dd");
    }

    /// <summary>A length of time in whole minutes. Empty (no value) is apart from Zero and counts as 0 in arithmetic.</summary>
    public struct Time : IComparable, IComparable<Time>, IEquatable<Time>
    {
        private readonly int minutes;
        private readonly bool empty;

        public Time(int hours, int minutes) : this(hours * 60 + minutes) { }
        public Time(int totalMinutes) { minutes = totalMinutes; empty = false; }
        private Time(bool empty) { minutes = 0; this.empty = empty; }

        public static readonly Time Empty = new Time(true);
        public static readonly Time Zero = new Time(0);

        public int TotalMinutes => minutes;

        public static Time operator +(Time a, Time b) => new Time(a.minutes + b.minutes);
        public static Time operator -(Time a, Time b) => new Time(a.minutes - b.minutes);
        public static bool operator ==(Time a, Time b) => a.Equals(b);
        public static bool operator !=(Time a, Time b) => !a.Equals(b);
        public static bool operator <(Time a, Time b) => a.minutes < b.minutes;
        public static bool operator >(Time a, Time b) => a.minutes > b.minutes;
        public static bool operator <=(Time a, Time b) => a.minutes <= b.minutes;
        public static bool operator >=(Time a, Time b) => a.minutes >= b.minutes;

        public int CompareTo(Time other) => minutes.CompareTo(other.minutes);
        public int CompareTo(object obj) => CompareTo((Time)obj);
        public bool Equals(Time other) => minutes == other.minutes && empty == other.empty;
        public override bool Equals(object obj) => obj is Time t && Equals(t);
        public override int GetHashCode() => empty ? -1 : minutes;
        public override string ToString() => empty ? "" : (minutes < 0 ? "-" : "") + Math.Abs(minutes) / 60 + ":" + (Math.Abs(minutes) % 60).ToString("00");
    }

    public struct YearMonth : IEquatable<YearMonth>
    {
        public YearMonth(int year, int month) { Year = year; Month = month; }
        public YearMonth(Date date) : this(date.Year, date.Month) { }

        public int Year { get; }
        public int Month { get; }
        public int Days => DateTime.DaysInMonth(Year, Month);
        public Date FirstDay => new Date(Year, Month, 1);

        public FromTo ToFromTo() => new FromTo(FirstDay, FirstDay.LastDayMonth());

        public bool Equals(YearMonth other) => Year == other.Year && Month == other.Month;
        public override bool Equals(object obj) => obj is YearMonth ym && Equals(ym);
        public override int GetHashCode() => Year * 12 + Month;
        public static bool operator ==(YearMonth a, YearMonth b) => a.Equals(b);
        public static bool operator !=(YearMonth a, YearMonth b) => !a.Equals(b);
        public override string ToString() => Year.ToString("0000") + "/" + Month.ToString("00");
    }

    public struct FromTo
    {
        public FromTo(Date from, Date to) { From = from; To = to; }
        public Date From { get; }
        public Date To { get; }
        public override string ToString() => From + ".." + To;
    }

    /// <summary>An amount with its currency symbol.</summary>
    public struct Currency
    {
        public Currency(decimal value, string symbol) { Value = value; Symbol = symbol; }
        public Currency(double value, string symbol) : this((decimal)value, symbol) { }

        public static readonly Currency Zero = new Currency(0m, "PLN");

        public decimal Value { get; }
        public string Symbol { get; }

        public static implicit operator Currency(decimal value) => new Currency(value, "PLN");
        public static Currency operator -(Currency a, Currency b) => new Currency(a.Value - b.Value, a.Symbol);
        public static bool operator <(Currency a, Currency b) => a.Value < b.Value;
        public static bool operator >(Currency a, Currency b) => a.Value > b.Value;
        public static bool operator <=(Currency a, Currency b) => a.Value <= b.Value;
        public static bool operator >=(Currency a, Currency b) => a.Value >= b.Value;
        public override string ToString() => Value.ToString("0.00", CultureInfo.InvariantCulture) + " " + Symbol;
    }

    /// <summary>An amount kept as a double; it mixes with Currency in arithmetic and comparisons.</summary>
    public struct DoubleCy
    {
        public DoubleCy(double value, string symbol) { Value = value; Symbol = symbol; }

        public double Value { get; }
        public string Symbol { get; }

        public static implicit operator DoubleCy(Currency c) => new DoubleCy((double)c.Value, c.Symbol);
        public static implicit operator Currency(DoubleCy d) => new Currency(d.Value, d.Symbol);
        public static Currency operator -(DoubleCy a, Currency b) => (Currency)a - b;
        public static bool operator <(Currency a, DoubleCy b) => a < (Currency)b;
        public static bool operator >(Currency a, DoubleCy b) => a > (Currency)b;
        public static bool operator <=(Currency a, DoubleCy b) => a <= (Currency)b;
        public static bool operator >=(Currency a, DoubleCy b) => a >= (Currency)b;
        public static bool operator <=(DoubleCy a, DoubleCy b) => a.Value <= b.Value;
        public static bool operator >=(DoubleCy a, DoubleCy b) => a.Value >= b.Value;
        public override string ToString() => ((Currency)this).ToString();
    }
}
