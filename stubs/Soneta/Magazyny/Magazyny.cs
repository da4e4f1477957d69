// Stand-in for enova365's warehouse module (Soneta.Magazyny): warehouses, lots (Zasob), stock movements (Obrot),
// stock figures and the host's stock engine run on approving documents. A plain stand-in written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Towary;
using Soneta.Types;

namespace Soneta.Magazyny
{
    public enum KierunekPartii
    {
        Przychód = 1, Przychod = 1, Przychodowa = 1, Dodatni = 1,
        Rozchód = -1, Rozchod = -1, Ujemny = -1
    }

    public enum KierunekMagazynu
    {
        Brak = 0, Przychód = 1, Rozchód = -1
    }

    public enum TypPartii
    {
        Normalna = 0, Kupna = 0, Dostawa = 0
    }

    public class Magazyn : Row
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public override string ToString() => Symbol;
    }

    /// <summary>A lot: where a quantity came from (the receiving position) and where it came from first.</summary>
    public class Partia
    {
        public Partia(PozycjaDokHandlowego pozycja)
        {
            Pozycja = pozycja;
        }

        public PozycjaDokHandlowego Pozycja { get; }
        public DokumentHandlowy Dokument => Pozycja?.Dokument;
        public Date Data => Dokument?.Data ?? Date.Empty;
        public Date DataZasobu => Data;
        public TypPartii Typ => Dokument?.TypPartii ?? TypPartii.Normalna;
        public override string ToString() => Pozycja?.ToString();
    }

    public class OkresMagazynowy
    {
        public bool Zamkniety { get; set; }
    }

    /// <summary>A quantity of goods in a warehouse from one lot. Ilosc is what is left of it once the issue documents
    /// in Bufor that name the lot as their delivery have theirs (as a document in Bufor holds its lots).</summary>
    public class Zasob : Row
    {
        internal Quantity Fizycznie;

        public Towar Towar { get; set; }
        public Magazyn Magazyn { get; set; }

        public Quantity Ilosc
        {
            get { return new Quantity(Fizycznie.Value - Stock.Zajete(this, null), Fizycznie.Symbol); }
            set { Fizycznie = value; }
        }

        public Partia Partia { get; set; }
        public Partia PartiaPierwotna { get; set; }
        public PozycjaDokHandlowego Pozycja => Partia?.Pozycja;
        public KierunekPartii Kierunek => KierunekPartii.Przychód;
        public DoubleCy Cena { get; set; }
        public OkresMagazynowy Okres { get; } = new OkresMagazynowy();
        public override string ToString() => (Towar?.Kod ?? "") + " " + Ilosc + " (" + Magazyn + ")";
    }

    public enum TypObrotu
    {
        Przychod, Rozchod
    }

    /// <summary>A stock movement: a receipt of a lot, or an issue from a lot.</summary>
    public class Obrot : Row
    {
        public TypObrotu Typ { get; set; }
        public Towar Towar { get; set; }
        public Magazyn Magazyn { get; set; }
        public Partia Przychod { get; set; }
        public Partia PrzychodPierwotny { get; set; }
        public Partia Rozchod { get; set; }
        public Partia PartiaPierwotna => PrzychodPierwotny;
        public Quantity Ilosc { get; set; }
        public Currency Wartosc { get; set; }
        public DoubleCy Cena { get; set; }
        public PozycjaDokHandlowego Pozycja => Typ == TypObrotu.Rozchod ? Rozchod.Pozycja : Przychod.Pozycja;
        public Date Data => Pozycja?.Dokument.Data ?? Date.Empty;
    }

    public class MagazynyModule : Module
    {
        private MagazynyModule(Session session) : base(session)
        {
            Magazyny = new MagazynTable(session);
            Zasoby = new ZasobTable(session);
            Obroty = new Table<Obrot>(session, "Obroty");
        }

        public static MagazynyModule GetInstance(ISessionable s)
        {
            return Instance(s, x => new MagazynyModule(x));
        }

        public MagazynTable Magazyny { get; }
        public ZasobTable Zasoby { get; }
        public Table<Obrot> Obroty { get; }

        public class MagazynTable : Table<Magazyn>
        {
            public MagazynTable(Session s) : base(s, "Magazyny")
            {
                WgSymbol = new UniqueKey<Magazyn>(s, "Magazyny", "Symbol");
            }

            public UniqueKey<Magazyn> WgSymbol { get; }
        }

        public class ZasobTable : Table<Zasob>
        {
            public ZasobTable(Session s) : base(s, "Zasoby")
            {
                WgMagazyn = new Key<Zasob>(s, "Zasoby", "Magazyn");
                WgPozycja = new Key<Zasob>(s, "Zasoby", "Partia.Pozycja");
                WgTowar = new Key<Zasob>(s, "Zasoby", "Towar");
                WgPartiaPierwotnaDokument = new Key<Zasob>(s, "Zasoby", "PartiaPierwotna.Dokument", "PartiaPierwotna.Pozycja.Ident");
            }

            public Key<Zasob> WgMagazyn { get; }
            public Key<Zasob> WgPozycja { get; }
            public Key<Zasob> WgTowar { get; }
            public Key<Zasob> WgPartiaPierwotnaDokument { get; }
        }
    }

    public static class MagazynyExtensions
    {
        public static MagazynyModule GetMagazyny(this Session session)
        {
            return MagazynyModule.GetInstance(session);
        }
    }

    /// <summary>Stock of a good in a warehouse (all warehouses when none is set).</summary>
    public class StanMagazynuWorker
    {
        [Context]
        public Towar Towar { get; set; }
        public Magazyn Magazyn { get; set; }
        public Date Data { get; set; } = Date.MaxValue;

        /// <summary>Stock on Data: receipts less issues up to that day.</summary>
        public Quantity Stan
        {
            get
            {
                if (Towar == null)
                    return Quantity.Zero;
                double q = 0;
                foreach (var o in MagazynyModule.GetInstance(Towar.Session).Obroty)
                {
                    if (o.Towar != Towar || (Magazyn != null && o.Magazyn != Magazyn) || o.Data > Data)
                        continue;
                    q += o.Typ == TypObrotu.Przychod ? o.Ilosc.Value : -o.Ilosc.Value;
                }
                return new Quantity(q, Towar.Jednostka?.Kod);
            }
        }

        /// <summary>Stock now: the lots in the warehouse.</summary>
        public Quantity StanRazem
        {
            get
            {
                if (Towar == null)
                    return Quantity.Zero;
                double q = MagazynyModule.GetInstance(Towar.Session).Zasoby
                    .Where(z => z.Towar == Towar && (Magazyn == null || z.Magazyn == Magazyn)).Sum(z => z.Ilosc.Value);
                return new Quantity(q, Towar.Jednostka?.Kod);
            }
        }
    }

    /// <summary>The host's stock engine: lots made on approving a receipt, taken on approving an issue, undone on going back.</summary>
    internal static class Stock
    {
        internal static bool Liczony(PozycjaDokHandlowego p) => p.Towar != null && p.Towar.Typ != TypTowaru.Usługa;

        /// <summary>What the issue documents in Bufor (other than the one given) hold of a lot they name as delivery.</summary>
        internal static double Zajete(Zasob z, DokumentHandlowy pomin)
        {
            if (z.Session == null || z.Partia?.Pozycja == null)
                return 0;
            return HandelModule.GetInstance(z.Session).PozycjeDokHan.WgDostawa[z.Partia.Pozycja]
                .Where(p => p.Dokument != pomin && p.Dokument.Bufor && p.Dokument.Magazyn == z.Magazyn
                    && p.Dokument.KierunekMagazynu == KierunekMagazynu.Rozchód && p.Ilosc.Value > 0)
                .Sum(p => p.Ilosc.Value);
        }

        private static double Wolne(Zasob z, DokumentHandlowy dok) => z.Fizycznie.Value - Zajete(z, dok);

        /// <summary>The lots of the position's good in its document's warehouse with something free for that document.</summary>
        private static List<Zasob> Dostepne(PozycjaDokHandlowego p) => MagazynyModule.GetInstance(p.Session).Zasoby
            .Where(z => z.Towar == p.Towar && z.Magazyn == p.Dokument.Magazyn && Wolne(z, p.Dokument) > 0).ToList();

        internal static void Zatwierdz(DokumentHandlowy dok)
        {
            var mm = MagazynyModule.GetInstance(dok.Session);
            // Corrections never move stock in this stub, so a correction that changes a quantity
            // leaves the lots as they were. In enova365, a quantity correction moves stock.
            if (dok.Korekta)
                return; // the callers' corrections (NowaKorekta, then new values) change values, not quantities
            if (dok.KierunekMagazynu == KierunekMagazynu.Przychód)
            {
                foreach (var p in dok.Pozycje.ToList())
                {
                    if (!Liczony(p) || p.Ilosc.Value <= 0)
                        continue;
                    var partia = new Partia(p);
                    Partia pierwotna = partia;
                    if (p.Dostawa != null)
                    {
                        var zrodlo = mm.Obroty.FirstOrDefault(o => o.Typ == TypObrotu.Przychod && o.Przychod.Pozycja == p.Dostawa);
                        pierwotna = zrodlo?.PrzychodPierwotny ?? new Partia(p.Dostawa);
                    }
                    var z = new Zasob { Towar = p.Towar, Magazyn = dok.Magazyn, Ilosc = p.Ilosc, Partia = partia, PartiaPierwotna = pierwotna, Cena = p.Cena };
                    mm.Zasoby.AddRow(z);
                    mm.Obroty.AddRow(new Obrot { Typ = TypObrotu.Przychod, Towar = p.Towar, Magazyn = dok.Magazyn, Przychod = partia, PrzychodPierwotny = pierwotna, Rozchod = new Partia(null), Ilosc = p.Ilosc, Cena = p.Cena, Wartosc = p.WartoscCy });
                }
            }
            else if (dok.KierunekMagazynu == KierunekMagazynu.Rozchód)
            {
                foreach (var p in dok.Pozycje.ToList())
                {
                    if (!Liczony(p) || p.Ilosc.Value <= 0)
                        continue;
                    var lots = Dostepne(p);
                    if (p.Dostawa != null)
                        lots = lots.Where(z => z.Partia.Pozycja == p.Dostawa || z.PartiaPierwotna.Pozycja == p.Dostawa).ToList();
                    else
                        lots = Engine.WybierzPartie(p, lots.OrderBy(z => z.Partia.Data).ThenBy(z => z.ID).ToList());
                    double need = p.Ilosc.Value;
                    foreach (var z in lots)
                    {
                        if (need <= 0)
                            break;
                        double take = Math.Min(need, Wolne(z, dok));
                        need -= take;
                        z.Fizycznie = new Quantity(z.Fizycznie.Value - take, z.Fizycznie.Symbol);
                        mm.Obroty.AddRow(new Obrot
                        {
                            Typ = TypObrotu.Rozchod, Towar = p.Towar, Magazyn = dok.Magazyn, Przychod = z.Partia, PrzychodPierwotny = z.PartiaPierwotna,
                            Rozchod = new Partia(p), Ilosc = new Quantity(take, p.Ilosc.Symbol), Cena = z.Cena, Wartosc = new Currency((decimal)(take * z.Cena.Value))
                        });
                        if (z.Fizycznie.Value <= 0)
                            z.Delete();
                    }
                    if (need > 1e-9)
                        throw new InvalidOperationException("Brak towaru " + p.Towar.Kod + " w magazynie " + dok.Magazyn + " (brakuje " + need + ")");
                }
                if (dok.MagazynDo != null)
                    Przesun(dok);
            }
        }

        /// <summary>An MM: a child MMP in MagazynDo receives what the MM issued, lot by lot.</summary>
        private static void Przesun(DokumentHandlowy mm)
        {
            var hm = HandelModule.GetInstance(mm.Session);
            var defMMP = hm.DefDokHandlowych.WgSymbolu["MMP"];
            var defRel = hm.DefRelHandlowych.FirstOrDefault(d => d.Nadrzedna == mm.Definicja && d.Podrzedne.Contains(defMMP));
            var mmp = new DokumentHandlowy { Definicja = defMMP, Magazyn = mm.MagazynDo };
            hm.DokHandlowe.AddRow(mmp);
            mmp.Kontrahent = mm.Kontrahent;
            var rel = new RelacjaHandlowa.Kopiowania(defRel, mm, mmp);
            hm.RelacjeHandlowe.AddRow(rel);
            foreach (var o in MagazynyModule.GetInstance(mm.Session).Obroty.Where(o => o.Typ == TypObrotu.Rozchod && o.Rozchod.Dokument == mm).ToList())
            {
                var p = new PozycjaDokHandlowego(mmp);
                hm.PozycjeDokHan.AddRow(p);
                p.Towar = o.Towar;
                p.Ilosc = o.Ilosc;
                p.Cena = o.Cena;
                p.Dostawa = o.Przychod.Pozycja;
                hm.PozRelHandlowej.AddRow(new PozycjaRelacjiHandlowej(rel, o.Rozchod.Pozycja, p, false));
            }
            mmp.Stan = StanDokumentuHandlowego.Zatwierdzony;
        }

        internal static void Cofnij(DokumentHandlowy dok)
        {
            var mm = MagazynyModule.GetInstance(dok.Session);
            if (dok.MagazynDo != null)
            {
                foreach (var mmp in dok.Podrzędne.Where(d => d.Definicja.Symbol == "MMP").ToList())
                {
                    mmp.Stan = StanDokumentuHandlowego.Bufor;
                    mmp.Delete();
                }
            }
            foreach (var o in mm.Obroty.Where(o => o.Pozycja?.Dokument == dok).ToList())
            {
                if (o.Typ == TypObrotu.Przychod)
                {
                    foreach (var z in mm.Zasoby.Where(z => z.Partia.Pozycja == o.Przychod.Pozycja).ToList())
                        z.Delete();
                }
                else
                {
                    var z = mm.Zasoby.FirstOrDefault(x => x.Partia.Pozycja == o.Przychod.Pozycja && x.Magazyn == o.Magazyn);
                    if (z != null)
                        z.Fizycznie = new Quantity(z.Fizycznie.Value + o.Ilosc.Value, z.Fizycznie.Symbol);
                    else
                        mm.Zasoby.AddRow(new Zasob { Towar = o.Towar, Magazyn = o.Magazyn, Ilosc = o.Ilosc, Partia = o.Przychod, PartiaPierwotna = o.PrzychodPierwotny, Cena = o.Cena });
                }
                o.Delete();
            }
        }

        internal static Currency WartoscZakupu(PozycjaDokHandlowego p)
        {
            if (p.Session == null)
                return Currency.Zero;
            var obroty = MagazynyModule.GetInstance(p.Session).Obroty.Where(o => o.Pozycja == p).ToList();
            if (obroty.Count == 0)
            {
                if (p.Dostawa != null && p.Ilosc.Value != 0)
                    return new Currency((decimal)(p.Ilosc.Value * p.Dostawa.Cena.Value));
                if (p.Dokument.KierunekMagazynu == KierunekMagazynu.Rozchód && p.Dokument.Bufor && Liczony(p))
                {
                    // an issue in Bufor is valued at the lots it would take, oldest first, in its warehouse
                    double need = p.Ilosc.Value;
                    decimal wartosc = 0;
                    foreach (var z in Dostepne(p).OrderBy(z => z.Partia.Data).ThenBy(z => z.ID))
                    {
                        double take = Math.Min(need, Wolne(z, p.Dokument));
                        need -= take;
                        wartosc += (decimal)(take * z.Cena.Value);
                    }
                    return new Currency(wartosc);
                }
                return p.Dokument.KierunekMagazynu == KierunekMagazynu.Przychód ? p.WartoscCy : Currency.Zero;
            }
            return new Currency(obroty.Sum(o => o.Wartosc.Value));
        }
    }
}

namespace Soneta.Magazyny
{
    /// <summary>Parameters of the stock-movement list: the day of the stock and the warehouse.</summary>
    public class ObrotyParams : ContextBase
    {
        public ObrotyParams(Context context) : base(context)
        {
        }

        public Date DataStanu { get; set; } = Date.Today;
        public Magazyn Magazyn { get; set; }
    }
}
