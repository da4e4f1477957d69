// The project's own DachyDBExt module (its tables and rows): WymiarDachu, a roof dimension of an order position
// (sheets × length) giving its mb and m2. Written from its callers in src/.
using System;
using Soneta.Handel;
using Soneta.Towary;

namespace DachyDBExt
{
    /// <summary>
    /// A roof dimension of an order position: Arkuszy sheets of Dlugosc mb each. IloscMB = Arkuszy × Dlugosc,
    /// IloscM2 = IloscMB × the covering width of the position's product (feature SzerokoscKrycia, mm).
    /// </summary>
    public class WymiarDachu : DachyExtModule.WymiarDachuRow
    {
        public WymiarDachu(PozycjaDokHandlowego pozycja) : base(pozycja)
        {
        }

        public override int Arkuszy
        {
            get { return base.Arkuszy; }
            set
            {
                base.Arkuszy = value;
                przeliczM2(false);
            }
        }

        public override Quantity Dlugosc
        {
            get { return base.Dlugosc; }
            set
            {
                base.Dlugosc = new Quantity(value.Value, "mb");
                przeliczM2(false);
            }
        }

        /// <summary>The total mb as a number.</summary>
        public double MB
        {
            get { return IloscMB.Value; }
        }

        /// <summary>Copies the sheets and the length of another dimension and recalculates.</summary>
        public void Init(WymiarDachu copy)
        {
            base.Arkuszy = copy.Arkuszy;
            base.Dlugosc = new Quantity(copy.Dlugosc.Value, "mb");
            przeliczM2(false);
        }

        /// <summary>
        /// Recalculates IloscMB (sheets × length) and IloscM2 (mb × the product's covering width in metres);
        /// odswiez also tells the session's views that the data changed.
        /// </summary>
        public void przeliczM2(bool odswiez)
        {
            IloscMB = new Quantity(Math.Round(Arkuszy * Dlugosc.Value, 4), "mb");
            IloscM2 = new Quantity(Math.Round(IloscMB.Value * SzerokoscKrycia, 4), "m2");
            if (odswiez && Session != null)
                Session.InvokeChanged();
        }

        /// <summary>The covering width of the position's product in metres; 0 when none.</summary>
        private double SzerokoscKrycia
        {
            get
            {
                Towar towar = Pozycja?.Towar;
                if (towar == null)
                    return 0.0;
                object v = towar.Features["SzerokoscKrycia"];
                if (v == null || v is string)
                    return 0.0;
                return Convert.ToDouble(v) / 1000.0;
            }
        }
    }
}
