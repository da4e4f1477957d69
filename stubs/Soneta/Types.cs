// Stand-in for enova365's value types (Soneta.Types: Currency, DoubleCy, Percent, Amount, Date, FromTo;
// Soneta.Towary: Quantity), written from their callers in src/, with the members and operators src/ uses.
// Quantity lives in Soneta.Towary because some files that use it import Soneta.Towary only.
using System;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>An amount of money: a decimal rounded to grosze (0.01), in PLN.</summary>
    public struct Currency : IEquatable<Currency>
    {
        public static readonly Currency Zero = new Currency(0m);

        private readonly decimal value;

        public Currency(decimal value)
        {
            this.value = Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }

        public Currency(double value)
            : this((decimal)value)
        {
        }

        public decimal Value
        {
            get { return value; }
        }

        public string Symbol
        {
            // The symbol is fixed at PLN in this stub, unlike enova365's Currency, which carries
            // the symbol of its own currency.
            get { return "PLN"; }
        }

        public static implicit operator Currency(decimal value)
        {
            return new Currency(value);
        }

        public static implicit operator DoubleCy(Currency currency)
        {
            return new DoubleCy((double)currency.value);
        }

        public static explicit operator Currency(DoubleCy price)
        {
            return new Currency(price.Value);
        }

        public static Currency operator +(Currency a, Currency b)
        {
            return new Currency(a.value + b.value);
        }

        public static Currency operator -(Currency a, Currency b)
        {
            return new Currency(a.value - b.value);
        }

        public static Currency operator *(Currency a, Percent p)
        {
            return new Currency(a.value * p.Value);
        }

        public static Currency operator *(double factor, Currency a)
        {
            return new Currency((decimal)factor * a.value);
        }

        public static bool operator ==(Currency a, Currency b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(Currency a, Currency b)
        {
            return a.value != b.value;
        }

        public bool Equals(Currency other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is Currency && Equals((Currency)obj);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture) + " " + Symbol;
        }
    }

    /// <summary>A price: a double in PLN (not rounded to grosze).</summary>
    public struct DoubleCy : IEquatable<DoubleCy>
    {
        private readonly double value;

        public DoubleCy(double value)
        {
            this.value = value;
        }

        public double Value
        {
            get { return value; }
        }

        public string Symbol
        {
            get { return "PLN"; }
        }

        public bool Equals(DoubleCy other)
        {
            return value.Equals(other.value);
        }

        public override bool Equals(object obj)
        {
            return obj is DoubleCy && Equals((DoubleCy)obj);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString("0.00##", CultureInfo.InvariantCulture) + " " + Symbol;
        }
    }

    /// <summary>A percentage kept as a fraction: 10% is 0.10, Hundred (100%) is 1.0.</summary>
    public struct Percent : IEquatable<Percent>
    {
        public static readonly Percent Zero = new Percent(0m);
        public static readonly Percent Hundred = new Percent(1m);

        private readonly decimal value;

        public Percent(decimal value)
        {
            this.value = value;
        }

        public decimal Value
        {
            get { return value; }
        }

        public static Percent operator +(Percent a, Percent b)
        {
            return new Percent(a.value + b.value);
        }

        public static double operator *(double d, Percent p)
        {
            return d * (double)p.value;
        }

        public bool Equals(Percent other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is Percent && Equals((Percent)obj);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return (value * 100m).ToString("0.##", CultureInfo.InvariantCulture) + "%";
        }
    }

    /// <summary>A measured amount (e.g. a weight) with its unit symbol, like "12.50 kg".</summary>
    public struct Amount : IEquatable<Amount>
    {
        public static readonly Amount Zero = new Amount(0.0, "");

        private readonly double value;
        private readonly string symbol;

        public Amount(double value, string symbol)
        {
            this.value = value;
            this.symbol = symbol ?? "";
        }

        public double Value
        {
            get { return value; }
        }

        public string Symbol
        {
            get { return symbol ?? ""; }
        }

        public bool Equals(Amount other)
        {
            return value.Equals(other.value) && Symbol == other.Symbol;
        }

        public override bool Equals(object obj)
        {
            return obj is Amount && Equals((Amount)obj);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            string text = value.ToString("0.00##", CultureInfo.InvariantCulture);
            return Symbol == "" ? text : text + " " + Symbol;
        }
    }

    /// <summary>A calendar day. The default value is Date.Empty (no date).</summary>
    public struct Date : IEquatable<Date>, IComparable<Date>, IComparable
    {
        public static readonly Date Empty = new Date();
        public static readonly Date MinValue = new Date(1900, 1, 1);
        public static readonly Date MaxValue = new Date(9999, 12, 31);

        private readonly DateTime value;

        public Date(int year, int month, int day)
        {
            value = new DateTime(year, month, day);
        }

        public Date(DateTime dateTime)
        {
            value = dateTime.Date;
        }

        public static Date Today
        {
            get { return new Date(DateTime.Today); }
        }

        public int Year
        {
            get { return value.Year; }
        }

        public int Month
        {
            get { return value.Month; }
        }

        public int Day
        {
            get { return value.Day; }
        }

        public Date AddDays(int days)
        {
            return new Date(value.AddDays(days));
        }

        /// <summary>The number of days from b to a.</summary>
        public static int operator -(Date a, Date b)
        {
            return (a.value - b.value).Days;
        }

        public static bool operator ==(Date a, Date b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(Date a, Date b)
        {
            return a.value != b.value;
        }

        public static bool operator <(Date a, Date b)
        {
            return a.value < b.value;
        }

        public static bool operator >(Date a, Date b)
        {
            return a.value > b.value;
        }

        public static bool operator <=(Date a, Date b)
        {
            return a.value <= b.value;
        }

        public static bool operator >=(Date a, Date b)
        {
            return a.value >= b.value;
        }

        public int CompareTo(Date other)
        {
            return value.CompareTo(other.value);
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;
            if (!(obj is Date))
                throw new ArgumentException("Object is not a Date.", "obj");
            return CompareTo((Date)obj);
        }

        public bool Equals(Date other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is Date && Equals((Date)obj);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            if (this == Empty)
                return "";
            return value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A range of days, both ends included. The default value (new FromTo()) is All.</summary>
    public struct FromTo : IEquatable<FromTo>
    {
        public static readonly FromTo All = new FromTo();
        public static readonly FromTo Empty = new FromTo(Date.MaxValue, Date.MinValue);

        // Date.Empty at an end means that end is open.
        private readonly Date from;
        private readonly Date to;

        public FromTo(Date from, Date to)
        {
            this.from = from;
            this.to = to;
        }

        public static FromTo Month(Date date)
        {
            return new FromTo(new Date(date.Year, date.Month, 1),
                new Date(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month)));
        }

        public static FromTo Year(Date date)
        {
            return new FromTo(new Date(date.Year, 1, 1), new Date(date.Year, 12, 31));
        }

        public Date From
        {
            get { return from == Date.Empty ? Date.MinValue : from; }
        }

        public Date To
        {
            get { return to == Date.Empty ? Date.MaxValue : to; }
        }

        public bool Contains(Date date)
        {
            return (from == Date.Empty || date >= from) && (to == Date.Empty || date <= to);
        }

        public static bool operator ==(FromTo a, FromTo b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(FromTo a, FromTo b)
        {
            return !a.Equals(b);
        }

        public bool Equals(FromTo other)
        {
            return From == other.From && To == other.To;
        }

        public override bool Equals(object obj)
        {
            return obj is FromTo && Equals((FromTo)obj);
        }

        public override int GetHashCode()
        {
            return From.GetHashCode() * 31 + To.GetHashCode();
        }

        public override string ToString()
        {
            return From + ".." + To;
        }
    }
}

namespace Soneta.Towary
{
    /// <summary>
    /// A quantity with its unit symbol (Jednostka.Kod: "kg", "mb", "m2", "szt"). A quantity without a symbol
    /// (Quantity.Zero, new Quantity(x)) takes the unit of the one it meets; two different units don't mix.
    /// </summary>
    public struct Quantity : IEquatable<Quantity>
    {
        public static readonly Quantity Zero = new Quantity(0.0, "");

        private readonly double value;
        private readonly string symbol;

        public Quantity(double value)
            : this(value, "")
        {
        }

        public Quantity(double value, string symbol)
        {
            this.value = value;
            this.symbol = symbol ?? "";
        }

        public double Value
        {
            get { return value; }
        }

        public string Symbol
        {
            get { return symbol ?? ""; }
        }

        public bool IsPlus
        {
            get { return value > 0; }
        }

        public static Quantity Min(Quantity a, Quantity b)
        {
            return new Quantity(Math.Min(a.value, b.value), CommonSymbol(a, b, "compare"));
        }

        public static Quantity operator +(Quantity a, Quantity b)
        {
            return new Quantity(a.value + b.value, CommonSymbol(a, b, "add"));
        }

        public static Quantity operator -(Quantity a, Quantity b)
        {
            return new Quantity(a.value - b.value, CommonSymbol(a, b, "subtract"));
        }

        public static Quantity operator *(Quantity a, double factor)
        {
            return new Quantity(a.value * factor, a.Symbol);
        }

        public static Quantity operator /(Quantity a, double divisor)
        {
            return new Quantity(a.value / divisor, a.Symbol);
        }

        /// <summary>The ratio of two quantities (e.g. kg per mb).</summary>
        public static double operator /(Quantity a, Quantity b)
        {
            return a.value / b.value;
        }

        public static bool operator <(Quantity a, Quantity b)
        {
            CommonSymbol(a, b, "compare");
            return a.value < b.value;
        }

        public static bool operator >(Quantity a, Quantity b)
        {
            CommonSymbol(a, b, "compare");
            return a.value > b.value;
        }

        public static bool operator ==(Quantity a, Quantity b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Quantity a, Quantity b)
        {
            return !a.Equals(b);
        }

        /// <summary>Equal values in the same unit (a quantity without a unit matches any unit).</summary>
        public bool Equals(Quantity other)
        {
            return value.Equals(other.value)
                && (Symbol == "" || other.Symbol == "" || Symbol == other.Symbol);
        }

        public override bool Equals(object obj)
        {
            return obj is Quantity && Equals((Quantity)obj);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            string text = value.ToString("0.00##", CultureInfo.InvariantCulture);
            return Symbol == "" ? text : text + " " + Symbol;
        }

        private static string CommonSymbol(Quantity a, Quantity b, string operation)
        {
            if (a.Symbol == "")
                return b.Symbol;
            if (b.Symbol == "" || a.Symbol == b.Symbol)
                return a.Symbol;
            throw new InvalidOperationException("Cannot " + operation + " quantities in different units: "
                + a + " and " + b + ".");
        }
    }
}
