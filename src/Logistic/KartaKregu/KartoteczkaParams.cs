/*
 * Holds filter settings in a context: a goods card, a supplier, a warehouse and a stock state.
 * Each setter stores its value and then calls OnChanged, and the warehouse counts as read-only
 * whenever the state is not NaStanie.
 */
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;

namespace DachyExt
{
    public class KarrtyKregowParams : ContextBase, INewBarCode
    {
        private Towar tow;
        private Kontrahent knt;
        private Magazyn mag;

        public enum StanKregu {NaStanie, Archiwalne, Wszystkie };
        /// <summary>
        /// Starts at NaStanie, so IsReadOnlyMagazyn returns false until Stan is changed.
        /// </summary>
        private StanKregu stan = StanKregu.NaStanie;

        public KarrtyKregowParams(Context context) : base(context)
        {
        }

         public StanKregu Stan
        {
            get
            {
                return stan;
            }
            set
            {
                stan = value;
                // Runs after the field is assigned, so anything reacting to it reads the new
                // value; the other setters keep the same order.
                OnChanged();
            }
        }

        public Towar Kartoteka
        {
            get
            {
                return tow;
            }
            set
            {
                tow = value;
                OnChanged();
            }
        }

        public Kontrahent Dostawca
        {
            get
            {
                return knt;
            }
            set
            {
                knt = value;
                OnChanged();
            }
        }

        public Magazyn Magazyn
        {
            get
            {
                return mag;
            }
            set
            {
                mag = value;
                OnChanged();
            }
        }

        public bool IsReadOnlyMagazyn ()
        {
            // Returns true for Archiwalne and Wszystkie. For example, setting Stan to Wszystkie
            // makes this return true.
            return Stan != StanKregu.NaStanie;
        }

        public object Enter(Context cx, string code, double quantity)
        {
            return null;
        }
    }
}
