// The project's own DachyDBExt module (its tables and rows): DachyExtModule with the tables RozDachElementy,
// WymiaryDachu and ProfilCeny, their keys and the row bases of their rows. Written from its callers in src/.
using Soneta.Business;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;

namespace DachyDBExt
{
    public class DachyExtModule : Module
    {
        public const string TabelaRozDachElementy = "RozDachElementy";
        public const string TabelaWymiaryDachu = "WymiaryDachu";
        public const string TabelaProfilCeny = "ProfilCeny";

        private DachyExtModule(Session session) : base(session)
        {
            RozDachElementy = new RozDachElemTable(session);
            WymiaryDachu = new WymiarDachuTable(session);
            ProfilCeny = new ProfilCenaTable(session);
        }

        public static DachyExtModule GetInstance(ISessionable s)
        {
            return Instance(s, x => new DachyExtModule(x));
        }

        public RozDachElemTable RozDachElementy { get; }
        public WymiarDachuTable WymiaryDachu { get; }
        public ProfilCenaTable ProfilCeny { get; }

        /// <summary>Elements of the settlement positions (raw material, foil, waste, packaging, pallets).</summary>
        public class RozDachElemTable : Table<RozDachElem>
        {
            public RozDachElemTable(Session s) : base(s, TabelaRozDachElementy)
            {
                WgPozycja = new Key<RozDachElem>(s, TabelaRozDachElementy, "Pozycja");
                WgPozycjaTyp = new Key<RozDachElem>(s, TabelaRozDachElementy, "Pozycja", "Typ");
                WgRealizacjaPozycja = new Key<RozDachElem>(s, TabelaRozDachElementy, "RealizacjaPozycja");
            }

            public Key<RozDachElem> WgPozycja { get; }
            public Key<RozDachElem> WgPozycjaTyp { get; }
            public Key<RozDachElem> WgRealizacjaPozycja { get; }
        }

        /// <summary>Roof dimensions (sheets × length) of the order positions.</summary>
        public class WymiarDachuTable : Table<WymiarDachu>
        {
            public WymiarDachuTable(Session s) : base(s, TabelaWymiaryDachu)
            {
                WgPozycja = new Key<WymiarDachu>(s, TabelaWymiaryDachu, "Pozycja");
            }

            public Key<WymiarDachu> WgPozycja { get; }
        }

        /// <summary>The profile price list: a price per profile and material.</summary>
        public class ProfilCenaTable : Table<ProfilCena>
        {
            public ProfilCenaTable(Session s) : base(s, TabelaProfilCeny)
            {
                WgProfil = new Key<ProfilCena>(s, TabelaProfilCeny, "Profil");
                ProfilMaterial = new UniqueKey<ProfilCena>(s, TabelaProfilCeny, "Profil", "Material");
            }

            public Key<ProfilCena> WgProfil { get; }
            public UniqueKey<ProfilCena> ProfilMaterial { get; }
        }

        /// <summary>The stored fields of an element of a settlement position.</summary>
        public abstract class RozDachElemRow : Row
        {
            protected RozDachElemRow(PozycjaDokHandlowego pozycja)
            {
                Pozycja = pozycja;
            }

            public DachyExtModule Module => DachyExtModule.GetInstance(Session);

            public PozycjaDokHandlowego Pozycja { get; }
            public TypElementuRozliczenia Typ { get; set; }
            public KierunekPartii KierunekMagazynu { get; set; }
            public Magazyn Magazyn { get; set; }
            public Towar Towar { get; set; }
            public virtual PozycjaDokHandlowego Dostawa { get; set; }
            public virtual Quantity Ilosc { get; set; }
            public Quantity IloscMB { get; set; } = new Quantity(0.0, "mb");
            public virtual Quantity IloscWyrobu { get; set; }
            public Currency Cena { get; set; }
            public Currency Wartosc { get; set; }
            public PozycjaDokHandlowego RealizacjaPozycja { get; set; }
        }

        /// <summary>The stored fields of a roof dimension of an order position.</summary>
        public abstract class WymiarDachuRow : Row
        {
            protected WymiarDachuRow(PozycjaDokHandlowego pozycja)
            {
                Pozycja = pozycja;
            }

            public DachyExtModule Module => DachyExtModule.GetInstance(Session);

            public PozycjaDokHandlowego Pozycja { get; }
            public virtual int Arkuszy { get; set; }
            public virtual Quantity Dlugosc { get; set; } = new Quantity(0.0, "mb");
            public Quantity IloscMB { get; set; } = new Quantity(0.0, "mb");
            public Quantity IloscM2 { get; set; } = new Quantity(0.0, "m2");
        }

        /// <summary>The stored fields of a price of a profile in a material.</summary>
        public abstract class ProfilCenaRow : Row
        {
            public DachyExtModule Module => DachyExtModule.GetInstance(Session);

            public Towar Profil { get; set; }
            public string Material { get; set; } = "";
            public Currency Cena { get; set; }
        }
    }
}
