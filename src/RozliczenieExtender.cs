/*
 * Backs a settlement view for a DokumentHandlowy: the user picks a document position, works with
 * its settlement elements (RozDachElem) grouped by type, chooses source coils and adjusts
 * quantities. State is shared through the static RozDachElem.TypParm, KierunekParm and
 * MagazynParm. Each Pozycje view getter sets these before asking PozycjaRozliczeniaWorker for its
 * rows, so the last view read decides what later code sees. WybranaPozycja feeds the worker and
 * the context. WskazKrag creates the selected element when needed and fills its delivery and
 * quantities from the chosen coil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Handel;
using Soneta.Towary;
using Soneta.Types;
using Soneta.Tools;
using DachyDBExt;
using Soneta.Magazyny;
using System.Linq.Expressions;

namespace DachyExt
{
    public class RozliczenieExtender : INewBarCode
    {
        PozycjaRozliczeniaWorker pWorker;
        PozycjaDokHandlowego aktualnaPozycja;


        RozDachElem wybranyElement;
        public Context Context { get; set; }
        /// <summary>
        /// Warehouse symbols are resolved through GetMagazyn; the raw-material, packaging and foil
        /// warehouses share one symbol.
        /// </summary>
        public static string FO_MAT = "OP.FO.MAT";
        public static string FO_RAL = "OP.FO.RAL";
        public static string FO_FILC = "OP.FO.FILC";

        public static string MAG_SUR = "MP";
        public static string MAG_OPAK = "MP";
        public static string MAG_FOLI = "MP";
        public static string MAG_PALET = "MH";

        public static string MAG_ODPADOW = "ODPAD";
        public DokumentHandlowy Dokument { get; set; }

        /// <summary>
        /// Dokument stays null when the context holds no DokumentHandlowy, and members that use it,
        /// such as GetMagazyn, need it set. The worker gets the same Context.
        /// </summary>
        public RozliczenieExtender(Context cx)
        {
            Context = cx;
            if (Context.Contains(typeof(DokumentHandlowy)))
            {
                Dokument = (DokumentHandlowy)Context[typeof(DokumentHandlowy)];
            }
            TypElementow = TypElementuRozliczenia.Surowce;
            pWorker = new PozycjaRozliczeniaWorker();
            pWorker.Context = Context;
        }
        public PozycjaDokHandlowego[] ZaznaczonePozycje { get; set; }
        public PozycjaDokHandlowego WybranaPozycja
        {
            get
            {
                return aktualnaPozycja;
            }
            // The position enters the context only when it belongs to the context's session. A
            // null position, or one from another session, removes any earlier position, so no
            // stale entry remains.
            set
            {
                aktualnaPozycja = value;
                pWorker.Pozycja = aktualnaPozycja;
                if ((aktualnaPozycja != null) && (Context.Session == aktualnaPozycja.Session))
                {
                    Context.Set(aktualnaPozycja);
                }
                else
                {
                    Context.Remove(typeof(PozycjaDokHandlowego));
                }
            }
        }
        public Magazyn GetMagazyn(string Symbol)
        {
            return Soneta.Magazyny.MagazynyModule.GetInstance(Dokument.Session).Magazyny.WgSymbol[Symbol];


        }
        public void PrzeliczWartosci()
        {
            foreach (var p in Dokument.Pozycje)
            {
                RozliczenieWorker.PrzeliczPozycje(p);
            }
        }
        public TypElementuRozliczenia TypElementow { get; set; }
        /// <summary>
        /// Sets the shared static parameters even when no position is selected, in which case it
        /// returns null. The foil, waste, packaging and pallet views below follow the same pattern
        /// with their own type, direction and warehouse.
        /// </summary>
        public View PozycjeSurowcow
        {
            get
            {

                RozDachElem.TypParm = TypElementuRozliczenia.Surowce;
                RozDachElem.KierunekParm = KierunekPartii.Rozchod;
                RozDachElem.MagazynParm = GetMagazyn(MAG_SUR);
                if (WybranaPozycja != null)
                {
                    return pWorker.PozycjeSurowcow;
                }
                else
                    return null;
            }
        }
        public View PozycjeFolii
        {
            get
            {

                RozDachElem.TypParm = TypElementuRozliczenia.Folia;
                RozDachElem.KierunekParm = KierunekPartii.Rozchod;
                RozDachElem.MagazynParm = GetMagazyn(MAG_FOLI);
                if (WybranaPozycja != null)
                {
                    return pWorker.PozycjeFolii;
                }
                else
                    return null;
            }
        }
        public View PozycjeOdpadow
        {
            get
            {

                RozDachElem.TypParm = TypElementuRozliczenia.Odpad;
                // Waste is the only view here with an incoming direction; raw materials and foil
                // use outgoing.
                RozDachElem.KierunekParm = KierunekPartii.Przychod;
                RozDachElem.MagazynParm = GetMagazyn(MAG_ODPADOW);
                if (WybranaPozycja != null)
                {
                    return pWorker.PozycjeOdpadow;
                }
                else
                    return null;
            }
        }
        public View PozycjeOpakowan
        {
            get
            {

                RozDachElem.TypParm = TypElementuRozliczenia.Opakowanie;
                // Packaging and pallets use the enum's default direction.
                RozDachElem.KierunekParm = default(KierunekPartii);
                RozDachElem.MagazynParm = GetMagazyn(MAG_OPAK);
                if (WybranaPozycja != null)
                {
                    return pWorker.PozycjeOpakowan;
                }
                else
                    return null;
            }
        }
        public View PozycjePalet
        {
            get
            {

                RozDachElem.TypParm = TypElementuRozliczenia.Palety;
                RozDachElem.KierunekParm = default(KierunekPartii);
                RozDachElem.MagazynParm = GetMagazyn(MAG_PALET);
                if (WybranaPozycja != null)
                {
                    return pWorker.PozycjePalet;
                }
                else
                    return null;
            }
        }
        public bool isVisible
        {
            get
            {
                return Dokument.Definicja.Symbol == RozliczeniaViewInfo.ROZ_DEF;
            }
        }
        public bool isWeb
        {

            get
            {
                return Soneta.Business.App.BusApplication.Instance.Is365;
            }
        }
        public bool isWindows
        {

            get
            {
                return !Soneta.Business.App.BusApplication.Instance.Is365;
            }
        }
        public bool isSurowce
        {
            get
            {
                return TypElementow == TypElementuRozliczenia.Surowce;
            }
        }
        public bool isFolia
        {
            get
            {
                return TypElementow == TypElementuRozliczenia.Folia;
            }
        }
        public bool isOdpad
        {
            get
            {
                return TypElementow == TypElementuRozliczenia.Odpad;
            }
        }
        public bool isOpakowanie
        {
            get
            {
                return TypElementow == TypElementuRozliczenia.Opakowanie;
            }
        }
        public bool isPalety
        {
            get
            {
                return TypElementow == TypElementuRozliczenia.Palety;
            }
        }

        /// <summary>
        /// Barcode entry is not handled by this extender; every call raises NotSupportedException.
        /// </summary>
        public object Enter(Context cx, string code, double quantity)
        {
            throw new NotSupportedException();
        }
        public string ElementyGroupOpis
        {
            get { return "Elementy rozliczenia - " + TypElementow.ToString(); }
        }

        public RozDachElem WybranaPozycjaRozliczenia
        {
            get
            {
                return wybranyElement;
            }
            // InvokeChanged can refresh bound views, and every Pozycje getter rewrites TypParm.
            // Saving and restoring it keeps the type that was in effect before the selection
            // changed.
            set
            {
                wybranyElement = value;

                var typParm = RozDachElem.TypParm;
                Dokument.Session.InvokeChanged();
                RozDachElem.TypParm = typParm;
            }
        }

        /// <summary>
        /// Returns a coil only when an element is selected and already has a delivery;
        /// PokazKarteKregu omits the delivery check.
        /// </summary>
        public KartaKregu WskazKrag
        {
            get
            {
                if ((WybranaPozycjaRozliczenia != null) && (WybranaPozycjaRozliczenia.Dostawa != null))
                {
                    RozDachElemWorker w = new RozDachElemWorker();
                    w.Elem = WybranaPozycjaRozliczenia;
                    return w.Krag;
                }
                return null;
            }
            set
            {
                // With no element selected, a new one is created for the current position and
                // added in its own transaction, so the steps below always have a row. Assigning it
                // through the property also triggers the refresh that preserves TypParm.
                if (WybranaPozycjaRozliczenia == null)
                {
                    using (var tran = Dokument.Session.Logout(true))
                    {

                        this.WybranaPozycjaRozliczenia = new RozDachElem(WybranaPozycja);

                        DachyExtModule.GetInstance(Dokument.Session).RozDachElementy.AddRow(this.WybranaPozycjaRozliczenia);
                        tran.CommitUI();
                    }
                }
                if (WybranaPozycjaRozliczenia != null)
                {
                    // Only an empty product quantity is filled, using the position's remaining
                    // amount, so a value entered earlier is kept.
                    if (WybranaPozycjaRozliczenia.IloscWyrobu.Value == 0)
                    {
                        WybranaPozycjaRozliczenia.IloscWyrobu = RozliczenieWorker.iloscWyrobuPozostala(WybranaPozycja);
                    }
                    WybranaPozycjaRozliczenia.Dostawa = value.Zasob.Partia.Pozycja;
                    // For coils kept in kg with no quantity yet, the weight defaults to the
                    // position's net mass. When MbKg and IloscMB are both nonzero, their product
                    // is used instead: 3.5 and 40 give 140 kg.
                    if ((value.Kartoteka.Jednostka.Kod == "kg") && (WybranaPozycjaRozliczenia.Ilosc.Value == 0))
                    {
                        Soneta.Towary.Quantity q = WybranaPozycja.MasaNetto;
                        double mbKg = (double)value.Zasob.PartiaPierwotna.Pozycja.Features["MbKg"];
                        if ((mbKg != 0) && (WybranaPozycjaRozliczenia.IloscMB.Value != 0))
                        {
                            q = new Quantity(mbKg * WybranaPozycjaRozliczenia.IloscMB.Value, "kg");
                        }
                        WybranaPozycjaRozliczenia.Ilosc = q;
                    }

                }
            }
        }
        /// <summary>
        /// The element's own warehouse takes precedence over the static MagazynParm. Only stock
        /// whose Towar code starts with "KR." is listed, restricted to the element's Towar when it
        /// has one; with no warehouse the result is an empty array.
        /// </summary>
        public object GetListWskazKrag()
        {
            List<KartaKregu> l = new List<KartaKregu>();
            var mag = RozDachElem.MagazynParm;
            if ((WybranaPozycjaRozliczenia != null) && (WybranaPozycjaRozliczenia.Magazyn != null))
            {
                mag = WybranaPozycjaRozliczenia.Magazyn;
            }
            if (mag != null)
            {
                foreach (var item in Soneta.Magazyny.MagazynyModule.GetInstance(Dokument.Session).Zasoby.WgMagazyn[mag])
                {
                    if ((WybranaPozycjaRozliczenia == null) || (WybranaPozycjaRozliczenia.Towar == null) || (item.Towar == WybranaPozycjaRozliczenia.Towar))
                    {
                        if (item.Towar.Kod.StartsWith("KR."))
                        {
                            l.Add(new KartaKregu(item));
                        }
                    }
                }
            }
            return l.ToArray();
        }

        public KartaKregu PokazKarteKregu()
        {
            if (WybranaPozycjaRozliczenia != null)
            {
                RozDachElemWorker w = new RozDachElemWorker();
                w.Elem = WybranaPozycjaRozliczenia;
                return w.Krag;
            }
            return null;
        }

        public void WyczyscDostawe()
        {
            if (WybranaPozycjaRozliczenia != null)
            {
                WybranaPozycjaRozliczenia.Dostawa = null;
            }
        }

        /// <summary>
        /// Needs at least one marked position, otherwise returns null. The warehouse is the
        /// MagazynParm left by the last view read, falling back to the document's own warehouse.
        /// </summary>
        public WybierzKragRozliczenie WskazKragLista()
        {
            if ((ZaznaczonePozycje != null) && (ZaznaczonePozycje.Length > 0))
            {

                WybierzKragRozliczenie r = new WybierzKragRozliczenie();
                if (RozDachElem.MagazynParm != null)
                {
                    r.Magazyn = RozDachElem.MagazynParm;
                }
                else
                {
                    r.Magazyn = Dokument.Magazyn;
                }
                r.Rozliczenie = this.Dokument;
                r.RozliczanePozycje = this.ZaznaczonePozycje;
                return r;
            }
            return null;
        }

        /// <summary>
        /// Divides each raw-material element's product quantity by the ratio of SurowceIloscWyrobu
        /// to the position's quantity. Example: 120 against 100 gives x = 1.2, so an element with
        /// 60 becomes 50.
        /// </summary>
        public void UzgodnijIloscWyrobu()
        {
            if (IsVisibleUzgodnijIloscWyrobu)
            {
                PozycjaRozliczeniaWorker pw = new PozycjaRozliczeniaWorker();
                pw.Pozycja = WybranaPozycja;
                double x = pw.SurowceIloscWyrobu.Value / WybranaPozycja.Ilosc.Value;
                using (var t = Dokument.Session.Logout(true))
                {
                    // Reading PozycjeSurowcow here also resets the static parameters to raw
                    // materials.
                    foreach (RozDachElem r in this.PozycjeSurowcow)
                    {
                        r.IloscWyrobu = r.IloscWyrobu / x;
                    }
                    t.CommitUI();
                }
            }
        }

        /// <summary>
        /// Uses a fresh worker for the check. Returns true only with a selected position, a nonzero
        /// remaining product amount and at least one raw-material row.
        /// </summary>
        public bool IsVisibleUzgodnijIloscWyrobu
        {
            get
            {
                if (WybranaPozycja != null)
                {
                    PozycjaRozliczeniaWorker pw = new PozycjaRozliczeniaWorker();
                    pw.Pozycja = WybranaPozycja;
                    return (pw.PozostalaIloscWyrobu.Value != 0) && (pw.PozycjeSurowcow.Count > 0);
                }
                return false;
            }
        }

        public DokumentHandlowy Zlecenie { get; set; }
        /// <summary>
        /// Offers every document of the ZLECP definition, unfiltered, as a new view.
        /// </summary>
        public object GetListZlecenie()
        {
            var hm = HandelModule.GetInstance(Dokument.Session);
            var def = hm.DefDokHandlowych.WgSymbolu["ZLECP"];
            return (hm.DokHandlowe.WgDefinicja[def][RowCondition.Empty].CreateView());
        }

        /// <summary>
        /// The chosen Zlecenie is cleared after it is added, so the picker starts empty for the
        /// next one.
        /// </summary>
        public void DodajZlecenie()
        {
            RozliczenieWorker w = new RozliczenieWorker();
            w.Dokument = this.Dokument;
            w.DodajZlecenieFN(this.Zlecenie);
            Zlecenie = null;
        }
    }
}
