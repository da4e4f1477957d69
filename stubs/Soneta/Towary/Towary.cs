// Stand-in for enova365's goods module (Soneta.Towary): goods cards and units. Written from the callers in src/.
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Magazyny;
using Soneta.Types;

namespace Soneta.Towary
{
    public enum TypTowaru
    {
        Towar = 0, Usługa = 1, Wyrób = 2, Produkt = 2, Surowiec = 3
    }

    public enum WyborPartiiOpcje
    {
        Standardowe = 0, Wszystkie = 1
    }

    public class OpcjeWyboruPartii
    {
        public WyborPartiiOpcje Opcje { get; set; }
    }

    public class Jednostka : Row
    {
        public string Kod { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public override string ToString() => Kod;
    }

    public class Towar : Row
    {
        public string Kod { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public TypTowaru Typ { get; set; }
        public Jednostka Jednostka { get; set; }
        public OpcjeWyboruPartii WyborPartiiOpcje { get; } = new OpcjeWyboruPartii();
        public bool NabywcaPodatnik { get; set; }
        public Amount MasaNetto { get; set; }
        public TowaryModule Module => TowaryModule.GetInstance(Session);

        public IEnumerable<Zasob> Zasoby => MagazynyModule.GetInstance(Session).Zasoby.WgTowar[this];
        public IEnumerable<Obrot> Obroty => MagazynyModule.GetInstance(Session).Obroty.Where(o => o.Towar == this).ToList();

        public override string ToString() => Kod;
    }

    public class TowaryModule : Module
    {
        private TowaryModule(Session session) : base(session)
        {
            Towary = new TowarTable(session);
            Jednostki = new JednostkaTable(session);
        }

        public static TowaryModule GetInstance(ISessionable s)
        {
            return Instance(s, x => new TowaryModule(x));
        }

        public TowarTable Towary { get; }
        public JednostkaTable Jednostki { get; }

        public class TowarTable : Table<Towar>
        {
            public TowarTable(Session s) : base(s, "Towary")
            {
                WgKodu = new UniqueKey<Towar>(s, "Towary", "Kod");
            }

            public UniqueKey<Towar> WgKodu { get; }
        }

        public class JednostkaTable : Table<Jednostka>
        {
            public JednostkaTable(Session s) : base(s, "Jednostki")
            {
                WgKodu = new UniqueKey<Jednostka>(s, "Jednostki", "Kod");
            }

            public UniqueKey<Jednostka> WgKodu { get; }
        }
    }
}
