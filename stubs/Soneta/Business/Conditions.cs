// Stand-in for enova365's row conditions (Soneta.Business): conditions evaluated on dotted paths of a row
// (properties, Features.Name, Workers.Name.Prop). Written from the callers in src/; not Soneta's code.
using System;
using System.Collections;
using System.Linq;

namespace Soneta.Business
{
    public abstract class RowCondition
    {
        public static readonly RowCondition Empty = new EmptyCondition();

        public abstract bool Check(object row);

        public static RowCondition operator &(RowCondition a, RowCondition b)
        {
            if (a == null || a is EmptyCondition)
                return b;
            if (b == null || b is EmptyCondition)
                return a;
            return new And(a, b);
        }

        public static RowCondition operator |(RowCondition a, RowCondition b)
        {
            if (a == null)
                return b;
            if (b == null)
                return a;
            return new Or(a, b);
        }

        private class EmptyCondition : RowCondition
        {
            public override bool Check(object row) => true;
        }

        public class And : RowCondition
        {
            private readonly RowCondition[] items;
            public And(params RowCondition[] items) { this.items = items; }
            public override bool Check(object row) => items.All(c => c == null || c.Check(row));
        }

        public class Or : RowCondition
        {
            private readonly RowCondition[] items;
            public Or(params RowCondition[] items) { this.items = items; }
            public override bool Check(object row) => items.Length == 0 || items.Any(c => c == null || c.Check(row));
        }

        /// <summary>Value of a dotted path on an object: properties, Features.Name, Workers.Name.</summary>
        public static object GetValue(object obj, string path)
        {
            string[] parts = path.Split('.');
            for (int i = 0; i < parts.Length && obj != null; i++)
            {
                string p = parts[i];
                if (p == "Features" && obj is Row r && i + 1 < parts.Length)
                {
                    obj = r.Features[parts[++i]];
                }
                else if (p == "Workers" && obj is Row w && i + 1 < parts.Length)
                {
                    obj = Host.CreateWorker(parts[++i], w);
                }
                else
                {
                    var prop = obj.GetType().GetProperty(p, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);
                    if (prop == null)
                    {
                        if (obj is Row rr)
                        {
                            obj = rr.Features[p];
                            continue;
                        }
                        throw new ArgumentException("Brak pola " + p + " w " + obj.GetType().Name);
                    }
                    obj = prop.GetValue(obj);
                }
            }
            return obj;
        }

        internal static bool Same(object a, object b)
        {
            if (a == null || b == null)
            {
                object x = a ?? b;
                return x == null || (x is string s && s == "");
            }
            if (a.GetType().IsEnum || b.GetType().IsEnum)
            {
                if (a.GetType().IsEnum && b.GetType().IsEnum && a.GetType() != b.GetType())
                    return false;
                return Convert.ToInt64(a) == Convert.ToInt64(b);
            }
            if (a is Row || b is Row)
                return ReferenceEquals(a, b);
            if (a is IConvertible && b is IConvertible && !(a is string) && !(b is string))
            {
                try { return Convert.ToDecimal(a) == Convert.ToDecimal(b); }
                catch { }
            }
            return a.Equals(b);
        }
    }

    public static class FieldCondition
    {
        public class Equal : RowCondition
        {
            private readonly string path;
            private readonly object value;
            public Equal(string path, object value) { this.path = path; this.value = value; }
            public override bool Check(object row) => Same(GetValue(row, path), value);
        }

        public class NotEqual : RowCondition
        {
            private readonly string path;
            private readonly object value;
            public NotEqual(string path, object value) { this.path = path; this.value = value; }
            public override bool Check(object row) => !Same(GetValue(row, path), value);
        }

        /// <summary>Text like a pattern with '%' as any run of characters.</summary>
        public class Like : RowCondition
        {
            private readonly string path;
            private readonly System.Text.RegularExpressions.Regex re;
            public Like(string path, string pattern)
            {
                this.path = path;
                re = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("%", ".*") + "$",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            public override bool Check(object row) => re.IsMatch(Convert.ToString(GetValue(row, path)) ?? "");
        }

        /// <summary>A date within a period.</summary>
        public class Contain : RowCondition
        {
            private readonly string path;
            private readonly Soneta.Types.FromTo period;
            public Contain(string path, Soneta.Types.FromTo period) { this.path = path; this.period = period; }
            public override bool Check(object row) => GetValue(row, path) is Soneta.Types.Date d && period.Contains(d);
        }

        /// <summary>Value empty (null, "", or a feature at its default) or not.</summary>
        public class Null : RowCondition
        {
            private readonly string path;
            private readonly bool isNull;
            public Null(string path, bool isNull) { this.path = path; this.isNull = isNull; }
            public Null(string path) : this(path, true) { }
            public override bool Check(object row)
            {
                object v = GetValue(row, path);
                bool empty = v == null || (v is string s && s == "") || (v.GetType().IsValueType && v.Equals(Activator.CreateInstance(v.GetType())));
                return empty == isNull;
            }
        }
    }
}
