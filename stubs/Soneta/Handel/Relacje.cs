// Stand-in for enova365's document relations service (Soneta.Handel.RelacjeDokumentow), the position-copy worker,
// advance-invoice worker and lot-choice workers (Soneta.Handel.Dostawy, Soneta.Magazyny.Dostawy).
// Works from the relation definitions of the configuration. A plain stand-in written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;

namespace Soneta.Handel.RelacjeDokumentow.Api
{
    public interface IRelacjeService
    {
        DokumentHandlowy[] NowyPodrzednyIndywidualny(DokumentHandlowy[] nadrzedne, string symbol, Context cx, HandlerSet handlers);
        DokumentHandlowy[] NowyPodrzednyZbiorczy(DokumentHandlowy[] nadrzedne, string symbol, Context cx, HandlerSet handlers);
        DokumentHandlowy[] DolaczPodrzednyIndywidualny(DokumentHandlowy[] nadrzedne, string relacja, Context cx, HandlerSet handlers);
        DokumentHandlowy[] DolaczNadrzedny(DokumentHandlowy[] podrzedne, string relacja, Context cx, HandlerSet handlers);
        IEnumerable<DokumentHandlowy> NowaKorekta(DokumentHandlowy[] dokumenty);
    }

    /// <summary>What the caller picks: the existing document(s) to join.</summary>
    public class WyborDokumentow
    {
        public DokumentHandlowy DokumentWybrany { get; set; }
        public DokumentHandlowy[] DokumentyWybrane { get; set; }
    }

    public class WyborDostaw
    {
        public DokumentDocelowy Docelowy { get; internal set; }
    }

    public class HandlerSet
    {
        public Func<Context, Magazyn> WybierzMagazynCallback { get; set; }
        public Action<WyborDokumentow> WybierzDokumentyCallback { get; set; }
        public Action<DokumentDocelowy> WybierzPozycjeCallback { get; set; }
        public Action<DokumentDocelowy> WybierzDokumentyZaliczkoweCallback { get; set; }
        public Action<WyborDostaw> WybierzDostawyCallback { get; set; }
    }

    /// <summary>The target document of a relation and the source positions offered to it.</summary>
    public class DokumentDocelowy
    {
        internal readonly Dictionary<PozycjaDokHandlowego, (bool kopiuj, Quantity ilosc)> Wybor = new Dictionary<PozycjaDokHandlowego, (bool, Quantity)>();
        internal readonly HashSet<DokumentHandlowy> ZaliczkiWybrane = new HashSet<DokumentHandlowy>();

        public DokumentHandlowy Dokument { get; internal set; }
        public DefRelacjiHandlowej Definicja { get; internal set; }
        public PozycjaDokHandlowego[] Pozycje { get; internal set; } = new PozycjaDokHandlowego[0];
        public DokumentHandlowy[] DokumentyZaliczkowe { get; internal set; } = new DokumentHandlowy[0];
        public Magazyn Magazyn { get; set; }
    }

    /// <summary>Whether and how much of a source position is copied into the target.</summary>
    public class RelacjaPozycjiWorker
    {
        public DokumentDocelowy Docelowy { get; set; }
        public PozycjaDokHandlowego Pozycja { get; set; }

        public bool Kopiuj
        {
            get { return Docelowy.Wybor.TryGetValue(Pozycja, out var w) && w.kopiuj; }
            set { Docelowy.Wybor[Pozycja] = (value, Docelowy.Wybor.TryGetValue(Pozycja, out var w) ? w.ilosc : Pozostało); }
        }

        public Quantity Ilość
        {
            get { return Docelowy.Wybor.TryGetValue(Pozycja, out var w) ? w.ilosc : Pozostało; }
            set { Docelowy.Wybor[Pozycja] = (Kopiuj, value); }
        }

        /// <summary>Quantity of the source position not yet passed on by this relation definition.</summary>
        public Quantity Pozostało => RelacjeService.Pozostalo(Pozycja, Docelowy.Definicja);

        /// <summary>Stock of the good in the target's warehouse.</summary>
        public Quantity Dostępne =>
            new StanMagazynuWorker { Towar = Pozycja.Towar, Magazyn = Docelowy.Magazyn ?? Docelowy.Dokument.Magazyn }.StanRazem;
    }
}

namespace Soneta.Handel.RelacjeDokumentow
{
    /// <summary>The host's relations service: new child documents, joining existing ones, corrections.</summary>
    public class RelacjeService : IRelacjeService
    {
        private readonly Session session;

        public RelacjeService(Session session)
        {
            this.session = session;
        }

        private HandelModule HM => HandelModule.GetInstance(session);

        private DokumentHandlowy Tu(DokumentHandlowy d) => d.Session == session ? d : HM.DokHandlowe[d.ID] ?? d;

        internal static Quantity Pozostalo(PozycjaDokHandlowego poz, DefRelacjiHandlowej def)
        {
            double used = poz.Session.Database.Rows("PozRelHandlowej").Cast<PozycjaRelacjiHandlowej>()
                .Where(r => r.Nadrzedna == poz && (def == null || r.Relacja?.Definicja == def)).Sum(r => r.Podrzedna.Ilosc.Value);
            return new Quantity(poz.Ilosc.Value - used, poz.Ilosc.Symbol);
        }

        private DefRelacjiHandlowej Definicja(DefDokHandlowego nadrzedna, DefDokHandlowego podrzedna, string nazwa)
        {
            return HM.DefRelHandlowych.FirstOrDefault(d => d.Nadrzedna == nadrzedna && !d.Blokada
                && (podrzedna == null || d.Podrzedne.Contains(podrzedna)) && (nazwa == null || d.ZNadrzednego.Nazwa == nazwa));
        }

        private DokumentHandlowy NowyDokument(DokumentHandlowy wzor, DefDokHandlowego def, Context cx, HandlerSet h)
        {
            var c = cx ?? new Context(session);
            c.Set(wzor);
            var dok = new DokumentHandlowy { Definicja = def, Magazyn = h?.WybierzMagazynCallback?.Invoke(c) ?? wzor.Magazyn, ZNadrzednego = true };
            if (dok.Magazyn != null && dok.Magazyn.Session != session)
                dok.Magazyn = MagazynyModule.GetInstance(session).Magazyny[dok.Magazyn.ID];
            HM.DokHandlowe.AddRow(dok);
            dok.Kontrahent = wzor.Kontrahent;
            return dok;
        }

        /// <summary>Relates the documents and copies the chosen positions (all remaining where no callback).</summary>
        private void Kopiuj(DefRelacjiHandlowej def, DokumentHandlowy[] nadrzedne, DokumentHandlowy podrzedny, HandlerSet h)
        {
            var relacje = new Dictionary<DokumentHandlowy, RelacjaHandlowa>();
            if (podrzedny.Kontrahent == null)
                podrzedny.Kontrahent = nadrzedne[0].Kontrahent; // a joined document without a contractor takes its parent's
            foreach (var n in nadrzedne)
            {
                var r = new RelacjaHandlowa.Kopiowania(def, n, podrzedny);
                HM.RelacjeHandlowe.AddRow(r);
                relacje[n] = r;
            }
            if (podrzedny.ZNadrzednego)
            {
                podrzedny.ZNadrzednego = false;
                Engine.DokumentDodany(podrzedny);
            }
            var docelowy = new DokumentDocelowy
            {
                Dokument = podrzedny, Definicja = def, Magazyn = podrzedny.Magazyn,
                Pozycje = nadrzedne.SelectMany(n => n.Pozycje).ToArray()
            };
            if (h?.WybierzPozycjeCallback != null)
                h.WybierzPozycjeCallback(docelowy);
            else
            {
                var w = new RelacjaPozycjiWorker { Docelowy = docelowy };
                foreach (var p in docelowy.Pozycje)
                {
                    w.Pozycja = p;
                    w.Kopiuj = w.Pozostało.IsPlus;
                    w.Ilość = w.Pozostało;
                }
            }
            if (docelowy.Magazyn != null && docelowy.Magazyn != podrzedny.Magazyn)
                podrzedny.Magazyn = docelowy.Magazyn;
            foreach (var src in docelowy.Pozycje)
            {
                if (!docelowy.Wybor.TryGetValue(src, out var wybor) || !wybor.kopiuj || wybor.ilosc.Value <= 0)
                    continue;
                var p = new PozycjaDokHandlowego(podrzedny);
                HM.PozycjeDokHan.AddRow(p);
                p.Towar = src.Towar;
                p.Cena = src.Cena;
                p.Ilosc = wybor.ilosc;
                // a value set by hand on the source (price after discount) is carried pro rata
                if (src.WartoscReczna && src.Ilosc.Value != 0)
                    p.WartoscCy = new Currency(Math.Round(src.WartoscCy.Value * (decimal)(wybor.ilosc.Value / src.Ilosc.Value), 2));
                foreach (var f in src.FeatureValues)
                    p.FeatureValues[f.Key] = f.Value;
                HM.PozRelHandlowej.AddRow(new PozycjaRelacjiHandlowej(relacje[src.Dokument], src, p, false));
            }
            h?.WybierzDostawyCallback?.Invoke(new WyborDostaw { Docelowy = docelowy });
        }

        public DokumentHandlowy[] NowyPodrzednyIndywidualny(DokumentHandlowy[] nadrzedne, string symbol, Context cx, HandlerSet handlers)
        {
            var def = HM.DefDokHandlowych.WgSymbolu[symbol];
            var wynik = new List<DokumentHandlowy>();
            foreach (var n0 in nadrzedne)
            {
                var n = Tu(n0);
                var rel = Definicja(n.Definicja, def, null);
                if (rel == null)
                    continue;
                var dok = NowyDokument(n, def, cx, handlers);
                Kopiuj(rel, new[] { n }, dok, handlers);
                wynik.Add(dok);
            }
            return wynik.ToArray();
        }

        public DokumentHandlowy[] NowyPodrzednyZbiorczy(DokumentHandlowy[] nadrzedne, string symbol, Context cx, HandlerSet handlers)
        {
            var def = HM.DefDokHandlowych.WgSymbolu[symbol];
            var n = nadrzedne.Select(Tu).ToArray();
            if (n.Length == 0)
                return new DokumentHandlowy[0];
            var rel = Definicja(n[0].Definicja, def, null);
            if (rel == null)
                return new DokumentHandlowy[0];
            var dok = NowyDokument(n[0], def, cx, handlers);
            Kopiuj(rel, n, dok, handlers);
            return new[] { dok };
        }

        public DokumentHandlowy[] DolaczPodrzednyIndywidualny(DokumentHandlowy[] nadrzedne, string relacja, Context cx, HandlerSet handlers)
        {
            var wynik = new List<DokumentHandlowy>();
            foreach (var n0 in nadrzedne)
            {
                var n = Tu(n0);
                var wybor = new WyborDokumentow();
                handlers?.WybierzDokumentyCallback?.Invoke(wybor);
                var cel = wybor.DokumentWybrany ?? wybor.DokumentyWybrane?.FirstOrDefault();
                if (cel == null)
                    continue;
                cel = Tu(cel);
                var rel = Definicja(n.Definicja, cel.Definicja, relacja);
                if (rel == null)
                    throw new InvalidOperationException("Brak relacji " + relacja + " z " + n.Definicja + " do " + cel.Definicja);
                Kopiuj(rel, new[] { n }, cel, handlers);
                if (!wynik.Contains(cel))
                    wynik.Add(cel);
            }
            return wynik.ToArray();
        }

        /// <summary>Attaches existing parents (e.g. advance invoices) to each document.</summary>
        public DokumentHandlowy[] DolaczNadrzedny(DokumentHandlowy[] podrzedne, string relacja, Context cx, HandlerSet handlers)
        {
            var wynik = new List<DokumentHandlowy>();
            foreach (var p0 in podrzedne)
            {
                var p = Tu(p0);
                var wybor = new WyborDokumentow();
                handlers?.WybierzDokumentyCallback?.Invoke(wybor);
                var nadrzedne = (wybor.DokumentyWybrane ?? (wybor.DokumentWybrany != null ? new[] { wybor.DokumentWybrany } : new DokumentHandlowy[0])).Select(Tu).ToArray();
                var docelowy = new DokumentDocelowy { Dokument = p, DokumentyZaliczkowe = nadrzedne, Magazyn = p.Magazyn };
                if (handlers?.WybierzDokumentyZaliczkoweCallback != null)
                    handlers.WybierzDokumentyZaliczkoweCallback(docelowy);
                else
                    foreach (var n in nadrzedne)
                        docelowy.ZaliczkiWybrane.Add(n);
                foreach (var n in nadrzedne.Where(docelowy.ZaliczkiWybrane.Contains))
                {
                    var def = Definicja(n.Definicja, p.Definicja, relacja);
                    if (def == null)
                        throw new InvalidOperationException("Brak relacji " + relacja + " z " + n.Definicja + " do " + p.Definicja);
                    var r = new RelacjaHandlowa(def, n, p);
                    HM.RelacjeHandlowe.AddRow(r);
                    r.Wartosc = n.BruttoCy;
                    wynik.Add(n);
                }
            }
            return wynik.ToArray();
        }

        /// <summary>A correction document (the definition's correction) with positions related by Korekcyjna.</summary>
        public IEnumerable<DokumentHandlowy> NowaKorekta(DokumentHandlowy[] dokumenty)
        {
            var wynik = new List<DokumentHandlowy>();
            foreach (var d0 in dokumenty)
            {
                var d = Tu(d0);
                var defKor = d.Definicja.DefinicjaKorekty;
                if (defKor == null)
                    continue;
                var rel = HM.DefRelHandlowych.FirstOrDefault(x => x.Nadrzedna == d.Definicja && x.Podrzedne.Contains(defKor))
                    ?? new DefRelacjiHandlowej { Nadrzedna = d.Definicja, Typ = TypRelacjiHandlowej.Korekcyjna };
                var kor = new DokumentHandlowy { Definicja = defKor, Magazyn = d.Magazyn, Data = d.Data };
                HM.DokHandlowe.AddRow(kor);
                kor.Kontrahent = d.Kontrahent;
                var r = new RelacjaHandlowa.Kopiowania(rel, d, kor);
                HM.RelacjeHandlowe.AddRow(r);
                foreach (var src in d.Pozycje.ToList())
                {
                    var p = new PozycjaDokHandlowego(kor);
                    HM.PozycjeDokHan.AddRow(p);
                    p.Towar = src.Towar;
                    p.Cena = src.Cena;
                    p.Ilosc = src.Ilosc;
                    p.WartoscCy = src.WartoscCy;
                    HM.PozRelHandlowej.AddRow(new PozycjaRelacjiHandlowej(r, src, p, true));
                }
                wynik.Add(kor);
            }
            return wynik;
        }
    }
}

namespace Soneta.Handel.Zaliczki
{
    /// <summary>Marks which advance invoices a document settles.</summary>
    public class DokumentHandlowyRealizacjaZaliczkiWorker
    {
        public DokumentDocelowy Docelowy { get; set; }
        public DokumentHandlowy Dokument { get; set; }

        public bool Wybrany
        {
            get { return Docelowy.ZaliczkiWybrane.Contains(Dokument); }
            set
            {
                if (value)
                    Docelowy.ZaliczkiWybrane.Add(Dokument);
                else
                    Docelowy.ZaliczkiWybrane.Remove(Dokument);
            }
        }
    }
}

namespace Soneta.Magazyny.Dostawy
{
    public class ZasobInfo
    {
        public Zasob FocusedZasob { get; set; }
    }

    public class DostawaInfo
    {
        public ZasobInfo ZasobInfo { get; } = new ZasobInfo();
    }

    /// <summary>One lot offered to a position: whether it is taken and how much.</summary>
    public class DostawaWorker
    {
        [Context]
        public Zasob Zasob { get; set; }

        public DostawaInfo Info { get; } = new DostawaInfo();

        public Quantity IloscDostepna => Zasob.Ilosc;

        public bool Pobrano
        {
            get { return Wybrane(Zasob.Session).ContainsKey(Zasob); }
            set
            {
                if (value)
                    Wybrane(Zasob.Session)[Zasob] = IloscDostepna;
                else
                    Wybrane(Zasob.Session).Remove(Zasob);
            }
        }

        public Quantity Ilość
        {
            get { return Wybrane(Zasob.Session).TryGetValue(Zasob, out Quantity q) ? q : Quantity.Zero; }
            set { Wybrane(Zasob.Session)[Zasob] = value; }
        }

        internal static Dictionary<Zasob, Quantity> Wybrane(Session s)
        {
            if (!s.Database.Items.TryGetValue("WybraneDostawy", out object o))
                s.Database.Items["WybraneDostawy"] = o = new Dictionary<Zasob, Quantity>();
            return (Dictionary<Zasob, Quantity>)o;
        }
    }
}

namespace Soneta.Handel.Dostawy
{
    /// <summary>What a lot-choice handler hands back: the handler applies the choice.</summary>
    public class QueryContextInformation
    {
        private readonly Delegate handler;

        internal QueryContextInformation(Delegate handler)
        {
            this.handler = handler;
        }

        public Delegate GetHandler() => handler;
    }

    /// <summary>The lots a position may take, and applying the chosen ones to it.</summary>
    public class DostawaWorker
    {
        private readonly Context context;

        public DostawaWorker(Context context)
        {
            this.context = context;
        }

        public DostawaWorker(Context context, PozycjaDokHandlowego[] pozycje) : this(context)
        {
            Pozycja = pozycje.FirstOrDefault();
        }

        public PozycjaDokHandlowego Pozycja { get; set; }

        public IEnumerable<Zasob> Zasoby => MagazynyModule.GetInstance(Pozycja.Session).Zasoby
            .Where(z => z.Towar == Pozycja.Towar && z.Magazyn == Pozycja.Dokument.Magazyn && z.Ilosc.Value > 0).ToList();

        /// <summary>The handler puts the chosen lots (with their price) of the position's good on it: the first on the
        /// position, the others on new positions of that good.</summary>
        public object WybierzDostawe()
        {
            var poz = Pozycja;
            var dok = poz.Dokument;
            Action apply = () =>
            {
                var wybrane = Soneta.Magazyny.Dostawy.DostawaWorker.Wybrane(dok.Session);
                var hm = HandelModule.GetInstance(dok.Session);
                var biezaca = poz;
                foreach (var kv in wybrane.Where(k => k.Key.Towar == poz.Towar && k.Key.Magazyn == dok.Magazyn).ToList())
                {
                    if (biezaca == null)
                    {
                        biezaca = new PozycjaDokHandlowego(dok);
                        hm.PozycjeDokHan.AddRow(biezaca);
                        biezaca.Towar = poz.Towar;
                    }
                    biezaca.Dostawa = kv.Key.Partia.Pozycja;
                    biezaca.Cena = kv.Key.Cena;
                    biezaca.Ilosc = kv.Value;
                    biezaca = null;
                    wybrane.Remove(kv.Key);
                }
            };
            return new QueryContextInformation(apply);
        }
    }
}
