// Stand-in for enova365's trade module (Soneta.Handel): documents, positions, definitions and relations, with the
// events the host raises to the extension's services. A plain stand-in written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;

namespace Soneta.Handel
{
    /// <summary>
    /// Models trade documents, their positions, document and relation definitions, and relations
    /// between documents and between positions, as session rows kept in the named tables that
    /// HandelModule creates. Adding a document, a position or a relation, deleting a document,
    /// setting a position's item and changing a document's state each call into Engine, and
    /// purchase value is read from Engine too. A position's value is quantity times price until a
    /// value is set directly, and setting a price switches it back to that product. Related
    /// documents and positions are found by scanning the relation rows on each access, not through
    /// keys.
    /// </summary>
    public enum StanDokumentuHandlowego
    {
        Bufor = 0, W_buforze = 0, Zatwierdzony = 1, Anulowany = 2
    }

    public enum KategoriaHandlowa
    {
        Sprzedaż = 1, SprzedażKraj = 1, Zakup = 2, ZakupKraj = 2, ZamówienieOdbiorcy = 3,
        Magazynowy = 5, Inna = 0
    }

    public enum TypRelacjiHandlowej
    {
        Zamówienie = 1, ZaplataPojedyncza = 1,
        Handlowa = 2, Rozliczenie = 2, Dostawa = 2, Realizacja = 2,
        Zaangażowania = 6, // a position's parent by Zaangażowania: the order it is committed to, by a trade or an order relation
        MagazynyMagazynSource = 3, ZadysponujZAP = 3,
        Korekcyjna = 4,
        Rozliczenia = 5
    }

    public partial class HandelModule : Module
    {
        private HandelModule(Session session) : base(session)
        {
            DokHandlowe = new DokumentHandlowyTable(session);
            PozycjeDokHan = new PozycjaDokHandlowegoTable(session);
            DefDokHandlowych = new DefDokHandlowychTable(session);
            DefRelHandlowych = new DefRelHandlowychTable(session);
            RelacjeHandlowe = new Table<RelacjaHandlowa>(session, "RelacjeHandlowe");
            PozRelHandlowej = new Table<PozycjaRelacjiHandlowej>(session, "PozRelHandlowej");
        }

        public static HandelModule GetInstance(ISessionable s)
        {
            return Instance(s, x => new HandelModule(x));
        }

        public DokumentHandlowyTable DokHandlowe { get; }
        public PozycjaDokHandlowegoTable PozycjeDokHan { get; }
        public DefDokHandlowychTable DefDokHandlowych { get; }
        public DefRelHandlowychTable DefRelHandlowych { get; }
        public Table<RelacjaHandlowa> RelacjeHandlowe { get; }
        public Table<PozycjaRelacjiHandlowej> PozRelHandlowej { get; }

        public class PozycjaDokHandlowegoTable : Table<PozycjaDokHandlowego>
        {
            public PozycjaDokHandlowegoTable(Session s) : base(s, "PozycjeDokHan")
            {
                WgDokument = new Key<PozycjaDokHandlowego>(s, "PozycjeDokHan", "Dokument");
                WgTowar = new Key<PozycjaDokHandlowego>(s, "PozycjeDokHan", "Towar");
                WgDostawa = new Key<PozycjaDokHandlowego>(s, "PozycjeDokHan", "Dostawa");
            }

            public Key<PozycjaDokHandlowego> WgDokument { get; }
            public Key<PozycjaDokHandlowego> WgTowar { get; }
            public Key<PozycjaDokHandlowego> WgDostawa { get; }
        }

        public class DefDokHandlowychTable : Table<DefDokHandlowego>
        {
            public DefDokHandlowychTable(Session s) : base(s, "DefDokHandlowych")
            {
                WgSymbolu = new UniqueKey<DefDokHandlowego>(s, "DefDokHandlowych", "Symbol");
            }

            public UniqueKey<DefDokHandlowego> WgSymbolu { get; }
        }

        public class DefRelHandlowychTable : Table<DefRelacjiHandlowej>
        {
            public DefRelHandlowychTable(Session s) : base(s, "DefRelHandlowych")
            {
            }
        }

    }

    public class DokumentHandlowyTable : Table<DokumentHandlowy>
    {
        public DokumentHandlowyTable(Session s) : base(s, "DokHandlowe")
        {
            WgDefinicja = new Key<DokumentHandlowy>(s, "DokHandlowe", "Definicja");
            WgKontrahent = new Key<DokumentHandlowy>(s, "DokHandlowe", "Kontrahent");
            WgDaty = new Key<DokumentHandlowy>(s, "DokHandlowe", "Data");
        }

        public Key<DokumentHandlowy> WgDefinicja { get; }
        public Key<DokumentHandlowy> WgKontrahent { get; }
        public Key<DokumentHandlowy> WgDaty { get; }
    }

    public class NumerDokumentu
    {
        internal DokumentHandlowy Dokument;
        public int Numer { get; set; }
        public string NumerPelny => (Dokument.Definicja?.Symbol ?? "") + " " + Numer + (string.IsNullOrEmpty(Dokument.Seria) ? "" : "/" + Dokument.Seria);
        public string NumerPelnyZapisany => NumerPelny;
        public override string ToString() => NumerPelny;
    }

    public class NumerObcy
    {
        public string Numer { get; set; } = "";
    }

    public class DaneDostawy
    {
        public Date Termin { get; set; } = Date.Empty;
        public string Odpowiedzialny { get; set; } = "";
    }

    public class DokumentHandlowy : HandelModule.DokumentHandlowyRow
    {
    }

    public partial class HandelModule
    {
    /// <summary>The document's fields and behaviour (as enova365 keeps them on the row base).</summary>
    public abstract class DokumentHandlowyRow : Row
    {
        private StanDokumentuHandlowego stan;
        private Magazyn magazyn;

        protected DokumentHandlowyRow()
        {
            Numer = new NumerDokumentu { Dokument = (DokumentHandlowy)this };
        }

        public HandelModule Module => HandelModule.GetInstance(Session);

        public DefDokHandlowego Definicja { get; set; }
        public Magazyn Magazyn
        {
            get { return magazyn; }
            set { magazyn = value; }
        }
        public Magazyn MagazynDo { get; set; }
        public Kontrahent Kontrahent { get; set; }
        public string Seria { get; set; } = "";
        public NumerDokumentu Numer { get; }
        public NumerObcy Obcy { get; } = new NumerObcy();
        public string Opis { get; set; } = "";
        public Date Data { get; set; } = Date.Today;
        public DaneDostawy Dostawa { get; } = new DaneDostawy();
        public Date DataOperacji { get; set; } = Date.Today;
        public Kontrahent Odbiorca { get; set; }
        public Lokalizacja OdbiorcaMiejsceDostawy { get; set; }
        public KontaktOsoba OsobaKontrahenta { get; set; }
        public string NumerPelnyZapisany => Numer.NumerPelny;
        public decimal WartośćWCenieZakupu => Pozycje.Sum(p => p.WartośćWCenieZakupu);
        public decimal WartośćMagazynowa => Pozycje.Sum(p => p.WartoscCy.Value);

        /// <summary>The last correction document of this one.</summary>
        public DokumentHandlowy DokumentKorygującyOstatni =>
            PodrzedneRelacje.Where(r => r.Typ == TypRelacjiHandlowej.Korekcyjna).Select(r => r.Podrzedny).LastOrDefault();
        public bool Korekta => Definicja != null && Definicja.Korekta;
        public KategoriaHandlowa Kategoria => Definicja?.Kategoria ?? KategoriaHandlowa.Inna;
        public KierunekMagazynu KierunekMagazynu => Definicja?.KierunekMagazynu ?? KierunekMagazynu.Brak;
        public TypPartii TypPartii => Definicja?.TypPartii ?? TypPartii.Normalna;
        public bool Bufor => Stan == StanDokumentuHandlowego.Bufor;

        /// <summary>The state; a change raises ZmianaStanu before and after, and moves stock.</summary>
        public StanDokumentuHandlowego Stan
        {
            get { return stan; }
            set
            {
                if (value == stan)
                    return;
                if (Session == null)
                {
                    stan = value;
                    return;
                }
                Engine.ZmianaStanu((DokumentHandlowy)this, value, () => stan = value);
            }
        }

        public SubTable<PozycjaDokHandlowego> Pozycje => HandelModule.GetInstance(Session).PozycjeDokHan.WgDokument[this];

        public IEnumerable<RelacjaHandlowa> PodrzedneRelacje => Session.Database.Rows("RelacjeHandlowe").Cast<RelacjaHandlowa>().Where(r => r.Nadrzedny == this).ToList();
        public IEnumerable<RelacjaHandlowa> NadrzedneRelacje => Session.Database.Rows("RelacjeHandlowe").Cast<RelacjaHandlowa>().Where(r => r.Podrzedny == this).ToList();

        public DokumentyRelacji Podrzędne => new DokumentyRelacji((DokumentHandlowy)this, true);
        public DokumentyRelacji Nadrzędne => new DokumentyRelacji((DokumentHandlowy)this, false);

        public Currency WartoscCy => new Currency(Pozycje.Sum(p => p.WartoscCy.Value));
        /// <summary>
        /// Net and gross of the document come out equal in this stub, because each position's gross
        /// is its net value; in enova365 a document's gross value includes VAT.
        /// </summary>
        public Currency NettoCy => WartoscCy;
        public Currency BruttoCy => new Currency(Pozycje.Sum(p => p.BruttoCy.Value));

        protected internal override void OnAdded()
        {
            if (Numer.Numer == 0)
                Numer.Numer = Session.Database.Rows("DokHandlowe").OfType<DokumentHandlowy>().Count(d => d.Definicja == Definicja);
            if (!ZNadrzednego)
                Engine.DokumentDodany((DokumentHandlowy)this);
        }

        /// <summary>Made from parents by the relations service: reported created once related to them.</summary>
        internal bool ZNadrzednego;

        protected internal override void OnDeleting()
        {
            Engine.Kasowanie((DokumentHandlowy)this, true);
        }

        protected internal override void OnDeleted()
        {
            var db = Session.Database;
            foreach (var p in db.Rows("PozycjeDokHan").OfType<PozycjaDokHandlowego>().Where(p => p.Dokument == this).ToList())
                p.Delete();
            db.Rows("RelacjeHandlowe").RemoveAll(r => ((RelacjaHandlowa)r).Nadrzedny == this || ((RelacjaHandlowa)r).Podrzedny == this);
            Engine.Kasowanie((DokumentHandlowy)this, false);
        }

        public override string ToString() => Numer.NumerPelny;
    }
    }

    /// <summary>The documents related to one document, by relation name (as seen from this side) or by type.</summary>
    public class DokumentyRelacji : IEnumerable<DokumentHandlowy>
    {
        private readonly DokumentHandlowy dok;
        private readonly bool podrzedne;

        internal DokumentyRelacji(DokumentHandlowy dok, bool podrzedne)
        {
            this.dok = dok;
            this.podrzedne = podrzedne;
        }

        private IEnumerable<RelacjaHandlowa> Relacje => podrzedne ? dok.PodrzedneRelacje : dok.NadrzedneRelacje;
        private DokumentHandlowy Drugi(RelacjaHandlowa r) => podrzedne ? r.Podrzedny : r.Nadrzedny;

        public RelacjeWgNazwy this[string nazwa] =>
            new RelacjeWgNazwy(Relacje.Where(r => r.Definicja != null && (podrzedne ? r.Definicja.ZNadrzednego.Nazwa : r.Definicja.ZPodrzednego.Nazwa) == nazwa).Select(Drugi).ToList());

        public DokumentHandlowy this[TypRelacjiHandlowej typ] => Relacje.Where(r => r.Typ == typ).Select(Drugi).FirstOrDefault();

        public IEnumerator<DokumentHandlowy> GetEnumerator() => Relacje.Select(Drugi).Distinct().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RelacjeWgNazwy
    {
        internal RelacjeWgNazwy(List<DokumentHandlowy> docs)
        {
            Dokumenty = docs.Distinct().ToArray();
        }

        public DokumentHandlowy[] Dokumenty { get; }
        public DokumentHandlowy Dokument => Dokumenty.FirstOrDefault();
    }

    public class PozycjaDokHandlowego : HandelModule.PozycjaDokHandlowegoRow
    {
        public PozycjaDokHandlowego(DokumentHandlowy dokument) : base(dokument)
        {
        }
    }

    public partial class HandelModule
    {
    /// <summary>The position's fields and behaviour (as enova365 keeps them on the row base).</summary>
    public abstract class PozycjaDokHandlowegoRow : Row
    {
        private Towar towar;
        private Quantity ilosc;
        private DoubleCy cena;
        private Currency wartosc;
        /// <summary>Whether the value was set by hand rather than worked out from quantity and price.</summary>
        internal bool WartoscReczna { get; private set; }

        protected PozycjaDokHandlowegoRow(DokumentHandlowy dokument)
        {
            Dokument = dokument;
        }

        public HandelModule Module => HandelModule.GetInstance(Session);

        public DokumentHandlowy Dokument { get; }
        public int Lp { get; internal set; }
        public Date Data => Dokument.Data;
        public int Ident => ID;
        public KierunekPartii KierunekMagazynu => Dokument.KierunekMagazynu == Soneta.Magazyny.KierunekMagazynu.Rozchód ? KierunekPartii.Rozchód : KierunekPartii.Przychód;
        public PozycjaDokHandlowego Dostawa { get; set; }

        public Towar Towar
        {
            get { return towar; }
            set
            {
                towar = value;
                if (value != null && (ilosc.Symbol == null || ilosc.Symbol == ""))
                    ilosc = new Quantity(ilosc.Value, value.Jednostka?.Kod);
                if (Session != null && value != null)
                    Engine.WyliczCene((PozycjaDokHandlowego)this);
            }
        }

        public Quantity Ilosc
        {
            get { return ilosc; }
            set
            {
                ilosc = new Quantity(value.Value, string.IsNullOrEmpty(value.Symbol) ? Towar?.Jednostka?.Kod : value.Symbol);
                if (!WartoscReczna)
                    wartosc = new Currency((decimal)ilosc.Value * (decimal)cena.Value);
            }
        }

        public DoubleCy Cena
        {
            get { return cena; }
            set
            {
                cena = value;
                WartoscReczna = false;
                wartosc = new Currency((decimal)ilosc.Value * (decimal)cena.Value);
            }
        }

        public Currency WartoscCy
        {
            get { return wartosc; }
            set
            {
                wartosc = value;
                WartoscReczna = true;
            }
        }

        public Currency NettoCy
        {
            get { return WartoscCy; }
            set { WartoscCy = value; }
        }

        /// <summary>
        /// Gross is the same as the net value in this stub, with no VAT added; in enova365 a
        /// position's gross value includes VAT.
        /// </summary>
        public Currency BruttoCy => WartoscCy;
        /// <summary>
        /// The price after discount is the plain price in this stub, so any discount is ignored; in
        /// enova365 it reflects the discount set on the position.
        /// </summary>
        public DoubleCy CenaPoRabacie => Cena;
        public decimal WartośćFakturowa => WartoscCy.Value;
        public Quantity MasaNetto => Towar == null ? Quantity.Zero : new Quantity(Ilosc.Value * Towar.MasaNetto.Value, "kg");

        /// <summary>Purchase value: the lots taken (issue) or received (receipt).</summary>
        public decimal WartośćWCenieZakupu => Engine.WartoscZakupu((PozycjaDokHandlowego)this).Value;
        public decimal WartośćWCenieZakupuBufor => Engine.WartoscZakupu((PozycjaDokHandlowego)this).Value;

        public bool IsReadOnlyTowar()
        {
            return !Dokument.Bufor;
        }

        public PozycjeSubTable Podrzędne => new PozycjeSubTable((PozycjaDokHandlowego)this, true);
        public PozycjeSubTable Nadrzędne => new PozycjeSubTable((PozycjaDokHandlowego)this, false);

        public SubTable<Zasob> Zasoby => MagazynyModule.GetInstance(Session).Zasoby.WgPozycja[this];
        public IEnumerable<Obrot> ObrotyWszystkieWgPartiiPierwotnej =>
            MagazynyModule.GetInstance(Session).Obroty.Where(o => o.PartiaPierwotna?.Pozycja == this).ToList();

        protected internal override void OnAdded()
        {
            Lp = Dokument.Pozycje.Count();
            Engine.PozycjaDodana((PozycjaDokHandlowego)this);
        }

        protected internal override void OnDeleted()
        {
            Session.Database.Rows("PozRelHandlowej").RemoveAll(r => ((PozycjaRelacjiHandlowej)r).Nadrzedna == this || ((PozycjaRelacjiHandlowej)r).Podrzedna == this);
        }

        public override string ToString() => Lp + ". " + (Towar?.Kod ?? "") + " " + Ilosc;

        /// <summary>Related positions of a position, by relation name or by type.</summary>
        public class PozycjeSubTable : IEnumerable<PozycjaDokHandlowego>
        {
            private readonly PozycjaDokHandlowego poz;
            private readonly bool podrzedne;

            internal PozycjeSubTable(PozycjaDokHandlowego poz, bool podrzedne)
            {
                this.poz = poz;
                this.podrzedne = podrzedne;
            }

            private IEnumerable<PozycjaRelacjiHandlowej> Relacje => poz.Session == null
                ? Enumerable.Empty<PozycjaRelacjiHandlowej>()
                : poz.Session.Database.Rows("PozRelHandlowej").Cast<PozycjaRelacjiHandlowej>().Where(r => (podrzedne ? r.Nadrzedna : r.Podrzedna) == poz).ToList();

            private PozycjaDokHandlowego Druga(PozycjaRelacjiHandlowej r) => podrzedne ? r.Podrzedna : r.Nadrzedna;

            public PozycjaRelacji this[string nazwa]
            {
                get
                {
                    var rel = Relacje.Where(r => r.Relacja?.Definicja != null &&
                        (podrzedne ? r.Relacja.Definicja.ZNadrzednego.Nazwa : r.Relacja.Definicja.ZPodrzednego.Nazwa) == nazwa).ToList();
                    return new PozycjaRelacji(poz, rel.Select(Druga).ToList(), rel, nazwa, podrzedne);
                }
            }

            public PozycjaDokHandlowego this[TypRelacjiHandlowej typ] => Relacje.Where(r => r.Relacja != null && (r.Relacja.Typ == typ
                || typ == TypRelacjiHandlowej.Zaangażowania && (r.Relacja.Typ == TypRelacjiHandlowej.Handlowa || r.Relacja.Typ == TypRelacjiHandlowej.Zamówienie))).Select(Druga).FirstOrDefault();

            public IEnumerator<PozycjaDokHandlowego> GetEnumerator() => Relacje.Select(Druga).GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>The positions related by one relation name, and the quantity not yet passed on.</summary>
        public class PozycjaRelacji
        {
            private readonly PozycjaDokHandlowego poz;
            private readonly List<PozycjaRelacjiHandlowej> relacje;
            private readonly string nazwa;
            private readonly bool podrzedne;

            internal PozycjaRelacji(PozycjaDokHandlowego poz, List<PozycjaDokHandlowego> pozycje, List<PozycjaRelacjiHandlowej> relacje, string nazwa, bool podrzedne)
            {
                this.poz = poz;
                Pozycje = pozycje.ToArray();
                this.relacje = relacje;
                this.nazwa = nazwa;
                this.podrzedne = podrzedne;
            }

            public PozycjaDokHandlowego[] Pozycje { get; }
            public PozycjaDokHandlowego Pozycja => Pozycje.FirstOrDefault();

            public Quantity PozostałoIlość
            {
                get
                {
                    double used = relacje.Sum(r => r.Podrzedna.Ilosc.Value);
                    return new Quantity(poz.Ilosc.Value - used, poz.Ilosc.Symbol);
                }
            }
        }
    }

    }

    /// <summary>A document definition: symbol, category, stock direction and relation definitions.</summary>
    public class DefDokHandlowego : Row
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public KategoriaHandlowa Kategoria { get; set; }
        public KierunekMagazynu KierunekMagazynu { get; set; }
        public TypPartii TypPartii { get; set; }
        public bool Korekta { get; set; }
        public DefDokHandlowego DefinicjaKorekty { get; set; }

        /// <summary>Relation definitions where this definition is the parent.</summary>
        public IEnumerable<DefRelacjiHandlowej> Podrzedne =>
            Session.Database.Rows("DefRelHandlowych").Cast<DefRelacjiHandlowej>().Where(d => d.Nadrzedna == this).ToList();

        /// <summary>(relation definition, child definition) pairs reachable from this definition.</summary>
        public IEnumerable<DefRelacjiPodrzedna> PodrzedneDefinicje => Podrzedne.SelectMany(d => d.PodrzedneDefinicje).ToList();

        public override string ToString() => Symbol;
    }

    public class DefRelacjiPodrzedna
    {
        public DefRelacjiHandlowej Definicja { get; internal set; }
        public DefDokHandlowego Podrzedna { get; internal set; }
    }

    public class NazwaRelacji
    {
        public string Nazwa { get; set; } = "";
    }

    /// <summary>A relation definition: a parent definition, one or more child definitions, names and type.</summary>
    public class DefRelacjiHandlowej : Row
    {
        public string Nazwa => ZNadrzednego.Nazwa;
        public DefDokHandlowego Nadrzedna { get; set; }
        public List<DefDokHandlowego> Podrzedne { get; } = new List<DefDokHandlowego>();
        public NazwaRelacji ZNadrzednego { get; } = new NazwaRelacji();
        public NazwaRelacji ZPodrzednego { get; } = new NazwaRelacji();
        public TypRelacjiHandlowej Typ { get; set; }
        public bool Blokada { get; set; }

        public IEnumerable<DefRelacjiPodrzedna> PodrzedneDefinicje => Podrzedne.Select(p => new DefRelacjiPodrzedna { Definicja = this, Podrzedna = p }).ToList();
    }

    /// <summary>A relation between two documents.</summary>
    public class RelacjaHandlowa : Row
    {
        public RelacjaHandlowa(DefRelacjiHandlowej definicja, DokumentHandlowy nadrzedny, DokumentHandlowy podrzedny)
        {
            Definicja = definicja;
            Nadrzedny = nadrzedny;
            Podrzedny = podrzedny;
        }

        public DefRelacjiHandlowej Definicja { get; }
        public DokumentHandlowy Nadrzedny { get; }
        public DokumentHandlowy Podrzedny { get; }
        public TypRelacjiHandlowej Typ => Definicja?.Typ ?? TypRelacjiHandlowej.Handlowa;
        public Currency Wartosc { get; set; }

        protected internal override void OnAdded()
        {
            Engine.RelacjaDodana(this);
        }

        /// <summary>A relation that copies positions (positions are related one by one).</summary>
        public class Kopiowania : RelacjaHandlowa
        {
            public Kopiowania(DefRelacjiHandlowej definicja, DokumentHandlowy nadrzedny, DokumentHandlowy podrzedny)
                : base(definicja, nadrzedny, podrzedny)
            {
            }
        }
    }

    /// <summary>A relation between a parent position and a child position.</summary>
    public class PozycjaRelacjiHandlowej : Row
    {
        public PozycjaRelacjiHandlowej(RelacjaHandlowa relacja, PozycjaDokHandlowego nadrzedna, PozycjaDokHandlowego podrzedna, bool korekta)
        {
            Relacja = relacja;
            Nadrzedna = nadrzedna;
            Podrzedna = podrzedna;
        }

        public RelacjaHandlowa Relacja { get; }
        public PozycjaDokHandlowego Nadrzedna { get; }
        public PozycjaDokHandlowego Podrzedna { get; }

        protected internal override void OnAdded()
        {
            Engine.PozycjaRelacjiDodana(this);
        }
    }
}
