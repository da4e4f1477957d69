// The project's own DachyDBExt module (its tables and rows): RozDachElem, an element of a settlement (ROZ) position,
// and TypElementuRozliczenia, the kinds of elements. Written from its callers in src/.
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;

namespace DachyDBExt
{
    public enum TypElementuRozliczenia
    {
        Surowiec = 0, Surowce = 0,
        Folia = 1,
        Odpad = 2,
        Opakowanie = 3,
        Paleta = 4, Palety = 4,
        Towar = 5,
        Dugość = 6
    }

    /// <summary>
    /// An element of a settlement position: a raw material (a coil delivery), foil, waste, packaging or a pallet,
    /// issued or received in a warehouse. Setting Ilosc works out IloscMB (kg ÷ the coil's MbKg) and Wartosc
    /// (Ilosc × the delivery's price) and, for an issued element, keeps its position on the settlement's "Rozchód"
    /// document (RWP).
    /// </summary>
    public class RozDachElem : DachyExtModule.RozDachElemRow
    {
        public const string RelacjaRozchod = "Rozchód";
        public const string SymbolRozchodu = "RWP";

        /// <summary>Defaults for new elements (the settlement form sets them for the list it shows).</summary>
        public static TypElementuRozliczenia TypParm = TypElementuRozliczenia.Surowiec;
        public static KierunekPartii KierunekParm = KierunekPartii.Rozchód;
        public static Magazyn MagazynParm = null;

        public RozDachElem(PozycjaDokHandlowego pozycja) : base(pozycja)
        {
            Typ = TypParm;
            KierunekMagazynu = KierunekParm;
            Magazyn = MagazynParm;
            base.IloscWyrobu = new Quantity(0.0, pozycja?.Ilosc.Symbol);
        }

        /// <summary>The next change of Ilosc stores the quantity only (and resets the flag).</summary>
        public bool DontCalc { get; set; }

        /// <summary>Whether the coil ends with this element (feature KoniecKregu).</summary>
        public bool KoniecKregu
        {
            get
            {
                object v = Features["KoniecKregu"];
                return v is bool && (bool)v;
            }
            set
            {
                Features["KoniecKregu"] = value;
            }
        }

        /// <summary>The coil delivery position; it gives the element its good.</summary>
        public override PozycjaDokHandlowego Dostawa
        {
            get { return base.Dostawa; }
            set
            {
                base.Dostawa = value;
                if (value != null && value.Towar != null)
                    Towar = value.Towar;
            }
        }

        public override Quantity IloscWyrobu
        {
            get { return base.IloscWyrobu; }
            set
            {
                string symbol = value.Symbol;
                if (symbol == "" && Pozycja != null)
                    symbol = Pozycja.Ilosc.Symbol;
                base.IloscWyrobu = new Quantity(value.Value, symbol);
            }
        }

        public override Quantity Ilosc
        {
            get { return base.Ilosc; }
            set
            {
                base.Ilosc = new Quantity(value.Value, value.Symbol == "" ? Jednostka : value.Symbol);
                if (DontCalc)
                {
                    DontCalc = false;
                    return;
                }
                if (Ilosc.Symbol == "mb")
                    IloscMB = Ilosc;
                else
                {
                    double mbKg = MbKg;
                    IloscMB = new Quantity(mbKg != 0 ? Ilosc.Value / mbKg : 0.0, "mb");
                }
                Przelicz();
            }
        }

        /// <summary>The mb the user types: sets IloscMB and works Ilosc back (mb × the coil's MbKg).</summary>
        public Quantity IloscMBEdit
        {
            get { return IloscMB; }
            set
            {
                IloscMB = new Quantity(value.Value, "mb");
                base.Ilosc = new Quantity(value.Value * MbKg, Jednostka == "" ? "kg" : Jednostka);
                if (DontCalc)
                {
                    DontCalc = false;
                    return;
                }
                Przelicz();
            }
        }

        /// <summary>kg per mb of the coil: the delivery position's feature MbKg, else its good's; 0 when none.</summary>
        private double MbKg
        {
            get
            {
                if (Dostawa == null)
                    return 0.0;
                double mbKg = Liczba(Dostawa.Features["MbKg"]);
                if (mbKg == 0.0 && Dostawa.Towar != null)
                    mbKg = Liczba(Dostawa.Towar.Features["MbKg"]);
                return mbKg;
            }
        }

        private string Jednostka
        {
            get
            {
                Towar towar = Towar ?? Dostawa?.Towar;
                return towar?.Jednostka?.Kod ?? "";
            }
        }

        private static double Liczba(object v)
        {
            if (v == null || v is string)
                return 0.0;
            return Convert.ToDouble(v);
        }

        /// <summary>Price and value from the delivery, and the realization position of an issued element.</summary>
        private void Przelicz()
        {
            if (Dostawa != null)
            {
                Cena = new Currency(Dostawa.Cena.Value);
                Wartosc = new Currency(Ilosc.Value * Dostawa.Cena.Value);
            }
            else
                Wartosc = new Currency((decimal)Ilosc.Value * Cena.Value);
            if (KierunekMagazynu == KierunekPartii.Rozchód)
                UstawRealizacje();
        }

        /// <summary>Keeps the element's position on the settlement's "Rozchód" document (made when missing).</summary>
        private void UstawRealizacje()
        {
            Session session = Session ?? Pozycja?.Session;
            if (session == null || Pozycja == null)
                return;
            if (RealizacjaPozycja == null)
            {
                if (Towar == null || Ilosc.Value == 0.0)
                    return;
                HandelModule hm = HandelModule.GetInstance(session);
                DokumentHandlowy rozchod = DokumentRozchodu(hm);
                PozycjaDokHandlowego pd = new PozycjaDokHandlowego(rozchod);
                hm.PozycjeDokHan.AddRow(pd);
                pd.Towar = Towar;
                pd.Dostawa = Dostawa;
                RealizacjaPozycja = pd;
            }
            else if (Dostawa != null && RealizacjaPozycja.Dostawa != Dostawa)
                RealizacjaPozycja.Dostawa = Dostawa;
            RealizacjaPozycja.Ilosc = Ilosc;
            if (Dostawa != null)
                RealizacjaPozycja.Cena = Dostawa.Cena;
        }

        /// <summary>The settlement's "Rozchód" document; a new RWP related to the settlement when there is none.</summary>
        private DokumentHandlowy DokumentRozchodu(HandelModule hm)
        {
            DokumentHandlowy rozliczenie = Pozycja.Dokument;
            DokumentHandlowy rozchod = rozliczenie.Podrzędne[RelacjaRozchod].Dokument;
            if (rozchod != null)
                return rozchod;
            DefDokHandlowego defRwp = hm.DefDokHandlowych.WgSymbolu[SymbolRozchodu];
            if (defRwp == null)
                throw new InvalidOperationException("Brak definicji dokumentu " + SymbolRozchodu + ".");
            DefRelacjiHandlowej defRel = hm.DefRelHandlowych
                .Where(d => d.Nadrzedna == rozliczenie.Definicja && d.Podrzedne.Contains(defRwp))
                .OrderBy(d => d.ZNadrzednego.Nazwa == RelacjaRozchod ? 0 : 1)
                .FirstOrDefault();
            if (defRel == null)
                throw new InvalidOperationException("Brak definicji relacji z " + rozliczenie.Definicja + " do " + SymbolRozchodu + ".");
            rozchod = new DokumentHandlowy();
            rozchod.Definicja = defRwp;
            rozchod.Magazyn = Magazyn ?? rozliczenie.Magazyn;
            rozchod.Data = rozliczenie.Data;
            hm.DokHandlowe.AddRow(rozchod);
            hm.RelacjeHandlowe.AddRow(new RelacjaHandlowa.Kopiowania(defRel, rozliczenie, rozchod));
            return rozchod;
        }
    }
}
