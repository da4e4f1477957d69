// Stand-in for enova365's trade events (Soneta.Handel): the service interfaces the extension implements, their
// arguments, and the engine that raises them where enova365 does (adding, approving, deleting, relating, lots).
// A plain stand-in written from the callers in src/; not Soneta's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Magazyny;
using Soneta.Types;

namespace Soneta.Handel
{
    public class ZmianaDokumentuHandlowegoArgs
    {
        public DokumentHandlowy Dokument { get; internal set; }
    }

    public class ZmianaStanuDokumentuHandlowegoArgs : ZmianaDokumentuHandlowegoArgs
    {
        public bool PrzedZmianą { get; internal set; }
        public StanDokumentuHandlowego NowyStan { get; internal set; }
    }

    public class ZmianaPozycjiDokumentuArgs
    {
        public PozycjaDokHandlowego Pozycja { get; internal set; }
    }

    public class WyliczenieCenyPozycjiDokumentuArgs
    {
        public PozycjaDokHandlowego Pozycja { get; internal set; }
        public Currency Cena { get; set; }
    }

    public interface IZmianaDokumentuHandlowego
    {
        void ZmianaWartości(ZmianaDokumentuHandlowegoArgs args);
        void ZmianaPozycji(ZmianaPozycjiDokumentuArgs args);
        void WyliczenieCenyPozycji(WyliczenieCenyPozycjiDokumentuArgs args);
        void ZmianaPłatności(ZmianaDokumentuHandlowegoArgs args);
        void ZmianaStanu(ZmianaStanuDokumentuHandlowegoArgs args);
        void Zatwierdzanie(ZmianaDokumentuHandlowegoArgs args);
        void Zatwierdzony(ZmianaDokumentuHandlowegoArgs args);
    }

    public class TworzenieDokumentuHandlowegoArgs
    {
        public DokumentHandlowy Dokument { get; internal set; }
        public PozycjaDokHandlowego Pozycja { get; internal set; }
    }

    public interface ITworzenieDokumentuHandlowego
    {
        void TworzenieDokumentu(TworzenieDokumentuHandlowegoArgs args);
        void DokumentUtworzony(TworzenieDokumentuHandlowegoArgs args);
        void DodawaniePozycji(TworzenieDokumentuHandlowegoArgs args);
        void PozycjaDodana(TworzenieDokumentuHandlowegoArgs args);
    }

    public class TworzenieRelacjiHandlowejArgs
    {
        public RelacjaHandlowa Relacja { get; internal set; }
    }

    public interface ITworzenieRelacjiHandlowej
    {
        void TworzenieRelacji(TworzenieRelacjiHandlowejArgs args);
    }

    public class TworzeniePozycjiRelacjiHandlowej
    {
        public PozycjaRelacjiHandlowej PozycjaRelacjiHandlowej { get; internal set; }
    }

    public interface ITworzeniePozycjiRelacjiHandlowej
    {
        void TworzeniePozycjiRelacji(TworzeniePozycjiRelacjiHandlowej args);
    }

    public class KasowanieDokumentuHandlowegoArgs
    {
        public DokumentHandlowy Dokument { get; internal set; }
    }

    public class KasowaniePozycjiDokumentuArgs
    {
        public PozycjaDokHandlowego Pozycja { get; internal set; }
    }

    public interface IKasowanieDokumentuHandlowego
    {
        void KasujDokument(KasowanieDokumentuHandlowegoArgs args);
        void DokumentSkasowany(KasowanieDokumentuHandlowegoArgs args);
        void KasujPozycje(KasowaniePozycjiDokumentuArgs args);
        void PozycjaSkasowana(KasowaniePozycjiDokumentuArgs args);
    }

    public class WybórPartiiTowaruArgs
    {
        public PozycjaDokHandlowego Pozycja { get; internal set; }
        public IEnumerable<Zasob> DostępneZasoby { get; internal set; }
        public List<Zasob> Zasoby { get; set; }
    }

    public interface IWybórPartiiTowaru
    {
        void WybierzPartie(WybórPartiiTowaruArgs args);
    }

    /// <summary>What the host does around documents: raises the services' events and moves stock.</summary>
    internal static class Engine
    {
        internal static void ZmianaStanu(DokumentHandlowy dok, StanDokumentuHandlowego nowy, Action apply)
        {
            var services = Host.Services<IZmianaDokumentuHandlowego>().ToList();
            foreach (var s in services)
                s.ZmianaStanu(new ZmianaStanuDokumentuHandlowegoArgs { Dokument = dok, PrzedZmianą = true, NowyStan = nowy });
            var stary = dok.Stan;
            if (stary == StanDokumentuHandlowego.Zatwierdzony && nowy == StanDokumentuHandlowego.Bufor)
                Stock.Cofnij(dok);
            if (nowy == StanDokumentuHandlowego.Zatwierdzony && stary == StanDokumentuHandlowego.Bufor)
            {
                try
                {
                    Stock.Zatwierdz(dok);
                }
                catch
                {
                    Stock.Cofnij(dok); // a failed issue stops the change: lots taken so far go back, the document stays in Bufor
                    throw;
                }
            }
            apply();
            foreach (var s in services)
                s.ZmianaStanu(new ZmianaStanuDokumentuHandlowegoArgs { Dokument = dok, PrzedZmianą = false, NowyStan = nowy });
        }

        internal static void DokumentDodany(DokumentHandlowy dok)
        {
            foreach (var s in Host.Services<ITworzenieDokumentuHandlowego>())
            {
                var a = new TworzenieDokumentuHandlowegoArgs { Dokument = dok };
                s.TworzenieDokumentu(a);
                s.DokumentUtworzony(a);
            }
        }

        internal static void PozycjaDodana(PozycjaDokHandlowego poz)
        {
            foreach (var s in Host.Services<ITworzenieDokumentuHandlowego>())
                s.PozycjaDodana(new TworzenieDokumentuHandlowegoArgs { Dokument = poz.Dokument, Pozycja = poz });
        }

        internal static void WyliczCene(PozycjaDokHandlowego poz)
        {
            foreach (var s in Host.Services<IZmianaDokumentuHandlowego>())
            {
                var a = new WyliczenieCenyPozycjiDokumentuArgs { Pozycja = poz, Cena = new Currency((decimal)poz.Cena.Value) };
                s.WyliczenieCenyPozycji(a);
                if (a.Cena.Value != (decimal)poz.Cena.Value)
                    poz.Cena = new DoubleCy((double)a.Cena.Value);
            }
        }

        internal static void Kasowanie(DokumentHandlowy dok, bool przed)
        {
            foreach (var s in Host.Services<IKasowanieDokumentuHandlowego>())
            {
                var a = new KasowanieDokumentuHandlowegoArgs { Dokument = dok };
                if (przed)
                    s.KasujDokument(a);
                else
                    s.DokumentSkasowany(a);
            }
        }

        internal static void RelacjaDodana(RelacjaHandlowa r)
        {
            foreach (var s in Host.Services<ITworzenieRelacjiHandlowej>())
                s.TworzenieRelacji(new TworzenieRelacjiHandlowejArgs { Relacja = r });
        }

        internal static void PozycjaRelacjiDodana(PozycjaRelacjiHandlowej r)
        {
            foreach (var s in Host.Services<ITworzeniePozycjiRelacjiHandlowej>())
                s.TworzeniePozycjiRelacji(new TworzeniePozycjiRelacjiHandlowej { PozycjaRelacjiHandlowej = r });
        }

        internal static List<Zasob> WybierzPartie(PozycjaDokHandlowego poz, List<Zasob> dostepne)
        {
            var a = new WybórPartiiTowaruArgs { Pozycja = poz, DostępneZasoby = dostepne, Zasoby = dostepne };
            foreach (var s in Host.Services<IWybórPartiiTowaru>())
                s.WybierzPartie(a);
            return a.Zasoby ?? dostepne;
        }

        internal static Currency WartoscZakupu(PozycjaDokHandlowego poz)
        {
            return Stock.WartoscZakupu(poz);
        }
    }
}
