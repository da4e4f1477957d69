/*
 * Adds toolbar actions to customer orders and delivery notes with the symbol "DD", and derives a
 * status and colours for each order line by following document relations. FunkcjaSkrotyDok first
 * resolves the order lines to work on (PozycjeZamowien) and passes them to the static operations
 * of PanelZamowienOperacjeWorker. Each action has a static IsVisible method of the same suffix,
 * which returns whether that action applies to a given document. PozycjaZamInfoWorker starts from
 * one line and walks parent and child relations to reach the linked ZF, ZO, issue, invoice,
 * transfer, production order, settlement and receipt lines. Its status and colour getters build on
 * those lookups. Nothing is cached, so every property read walks the relations again.
 */
using Soneta.Business;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Types;
using Soneta.Handel;
using Soneta.Core;
using Soneta.Towary;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DachyExt
{
   
    /// <summary>
    /// Actions bound to the document in context; none of them keeps state besides that document.
    /// </summary>
    public class FunkcjaSkrotyDok
    {
        [Context]
        public DokumentHandlowy Dokument { get; set; }

        /// <summary>
        /// Resolves the order lines that every action works on, and rebuilds the array on each
        /// read. It returns null for any document that is neither a customer order nor a "DD"
        /// document, so the actions pass null on.
        /// </summary>
        public PozycjaDokHandlowego[] PozycjeZamowien
        {
            get
            {

                // A customer order supplies its own lines directly.
                if (Dokument.Definicja.Kategoria == KategoriaHandlowa.ZamówienieOdbiorcy)
                {
                    return Dokument.Pozycje.ToArray();
                }
                else if ((Dokument.Definicja.Symbol == "DD"))
                {
                    // A "DD" document supplies the parent order line of each of its lines. Lines
                    // without a parent order are skipped, so the result can be shorter than the
                    // document or empty.
                    var result = new List<PozycjaDokHandlowego>();
                    foreach (var poz in Dokument.Pozycje)
                    {
                        if (poz.Nadrzędne[TypRelacjiHandlowej.Zamówienie] != null)
                            result.Add(poz.Nadrzędne[TypRelacjiHandlowej.Zamówienie]);
                    }
                    return result.ToArray();
                }
                return null;
            }
        }

        #region Faktura
        [Action("Faktura", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public object TworzFakture()
        {
            // Passes false to the shared creation method; the receipt action passes true for the
            // same order lines.
            return PanelZamowienOperacjeWorker.TworzFaktureStatic(PozycjeZamowien, false);
          
        }

        public static bool IsVisibleTworzFakture(DokumentHandlowy dok)
        {
            // Requires a confirmed document that is the first order in its chain. That is either a
            // customer order with no parent order, or a "DD" whose parent order has no parent
            // order of its own. Example: DD → ZO → ZF is hidden, because the ZO still has a
            // parent.
            return !dok.Bufor && ((dok.Definicja.Kategoria == KategoriaHandlowa.ZamówienieOdbiorcy && dok.Nadrzędne[TypRelacjiHandlowej.Zamówienie] == null) || (dok.Definicja.Symbol == "DD" && dok.Nadrzędne[TypRelacjiHandlowej.Zamówienie] != null && dok.Nadrzędne[TypRelacjiHandlowej.Zamówienie].Nadrzędne[TypRelacjiHandlowej.Zamówienie] == null));
        }
        #endregion

        #region Paragon
        [Action("Paragon", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public object TworzParagon()
        {
            return PanelZamowienOperacjeWorker.TworzFaktureStatic(PozycjeZamowien, true);
 
        }

        public static bool IsVisibleTworzParagon(DokumentHandlowy dok)
        {
            // Same rule as the invoice action, plus a contractor whose StatusPodmiotu is Finalny.
            // A document without a contractor never shows the action.
            return !dok.Bufor && dok.Kontrahent != null && dok.Kontrahent.StatusPodmiotu == StatusPodmiotu.Finalny && ((dok.Definicja.Kategoria == KategoriaHandlowa.ZamówienieOdbiorcy && dok.Nadrzędne[TypRelacjiHandlowej.Zamówienie] == null) || (dok.Definicja.Symbol == "DD" && dok.Nadrzędne[TypRelacjiHandlowej.Zamówienie] != null && dok.Nadrzędne[TypRelacjiHandlowej.Zamówienie].Nadrzędne[TypRelacjiHandlowej.Zamówienie] == null));
        }
        #endregion

        #region Dowód dostawy
        [Action("Dowód dostawy", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public DokumentHandlowy DowodDostawy()
        {
            
            // If a child document already exists under the "Dowód dostawy" relation, it is
            // returned, so a second one is never created.
            if (Dokument.Podrzędne["Dowód dostawy"].Dokument != null)
                return Dokument.Podrzędne["Dowód dostawy"].Dokument;

            Soneta.Handel.DokumentHandlowy[] docsDD = null;
            // The new document is created and saved in its own session. Dokument is re-read there
            // by Guid, so the context session stays untouched until the result is fetched back.
            using (Session session = Dokument.Session.Login.CreateSession(false, false))
            {
                var handelModule = HandelModule.GetInstance(session);
                var serwisRelacji = (IRelacjeService)session.GetService(typeof(IRelacjeService));
                // Asks the relation service for a single "DD" child of the order. The callback
                // below chooses which target lines are copied and in what quantity.
                docsDD = serwisRelacji.NowyPodrzednyIndywidualny(new Soneta.Handel.DokumentHandlowy[] { handelModule.DokHandlowe[Dokument.Guid] }
                                                    , "DD"
                                                    , null
                                                    , new HandlerSet { WybierzPozycjeCallback = docelowy =>
                                {
                                    var Worker = new RelacjaPozycjiWorker { Docelowy = docelowy };
                                    foreach (Soneta.Handel.PozycjaDokHandlowego poz in docelowy.Pozycje)
                                    {
                                        Worker.Pozycja = poz;
                                        // Only lines with a positive remaining quantity are
                                        // copied, and each takes exactly that remainder. Example:
                                        // ordered 10 with 7 already delivered gives 3 copied,
                                        // while 0 remaining leaves the line out.
                                        Worker.Kopiuj = Worker.Pozostało.IsPlus;
                                        if (Worker.Kopiuj)
                                        {
                                            Worker.Ilość = Worker.Pozostało;
                                        }
                                    }
                                } });
                // Without this save, disposing the session would drop the created document.
                session.Save();
            }
            // The created document belongs to the disposed session, so it is fetched again by ID
            // from the context module. If nothing was created, the action returns null.
            return docsDD is null || docsDD.Length == 0 ? null : Dokument.Module.DokHandlowe[docsDD[0].ID];
        }

        public static bool IsVisibleDowodDostawy(DokumentHandlowy dok)
        {
            // Only documents with the symbol "ZO" qualify, tested by symbol rather than by
            // category.
            return !dok.Bufor && dok.Definicja.Symbol == "ZO";
        }
        #endregion

        #region WZ
        [Action("WZ", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public object WZ()
        {
   
            // The flag is true whenever the current login has an entry in nieUwzgledniajDostaw;
            // the stored value itself is ignored.
            var result =
         PanelZamowienOperacjeWorker.TworzWZNew(PozycjeZamowien, PanelZamowienOperacjeWorker.nieUwzgledniajDostaw.TryGetValue(Dokument.Session.Login, out _));

            // A single created document is returned on its own. A larger or empty result is
            // returned as the whole result object.
            if (result != null && result.Dokumenty.Count == 1)
            {
                return result.Dokumenty[0];
            }

            return result;
        }
        public static bool IsVisibleWZ(DokumentHandlowy dok)
        {
            return !dok.Bufor && (dok.Definicja.Kategoria == KategoriaHandlowa.ZamówienieOdbiorcy || dok.Definicja.Symbol == "DD");
        }

        #endregion

        #region Zlecenia produkcyjne
        [Action("Zlecenie", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public object Zlecenia()
        {

            return PanelZamowienOperacjeWorker.ZleceniaFN(PozycjeZamowien);

        }
        public static bool IsVisibleZlecenia(DokumentHandlowy dok)
        {

            // Shown only when the UzywajZlecenProdukcyjnych setting, read through the
            // configuration session, is on and the document is a confirmed order or "DD".
            return new CfgDachyConfigExtender() { Session = dok.Session.Login.ConfigSession }.UzywajZlecenProdukcyjnych && !dok.Bufor && (dok.Definicja.Kategoria == KategoriaHandlowa.ZamówienieOdbiorcy || dok.Definicja.Symbol == "DD");

        }
        #endregion

        #region Rozlicz
        [Action("Rozlicz", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public Soneta.Handel.DokumentHandlowy Rozlicz()
        {
            return PanelZamowienOperacjeWorker.RozliczFN(PozycjeZamowien);
        }
        public static bool IsVisibleRozlicz(DokumentHandlowy dok)
        {

            return !dok.Bufor && (dok.Definicja.Kategoria == KategoriaHandlowa.ZamówienieOdbiorcy || dok.Definicja.Symbol == "DD");

        }

     


        #endregion

        #region Rezerwuj
        [Action("Rezerwuj", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public object RezerwujPozycje()
        {

    
            return PanelZamowienOperacjeWorker.RezerwujPozycje(PozycjeZamowien);

        }
        public static bool IsVisibleRezerwujPozycje(DokumentHandlowy dok)
        {

            // Same pattern as the production order rule, gated by the UzywajRezerwacji setting
            // instead.
            return new CfgDachyConfigExtender() { Session = dok.Session.Login.ConfigSession }.UzywajRezerwacji && !dok.Bufor && (dok.Definicja.Kategoria == KategoriaHandlowa.ZamówienieOdbiorcy || dok.Definicja.Symbol == "DD");

        }
        #endregion

        #region MM
        [Action("MM", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public object MM()
          
        {

            // Passes the same per-login flag as the WZ action.
            return PanelZamowienOperacjeWorker.TworzMM(PozycjeZamowien, PanelZamowienOperacjeWorker.nieUwzgledniajDostaw.TryGetValue(Dokument.Session.Login, out _));
        }

        public static bool IsVisibleMM(DokumentHandlowy Dok)
        {

            // Needs a confirmed ZO that has a parent order, or a "DD" whose order has a parent
            // order. This is the opposite of the invoice rule. Example: DD → ZO → ZF shows MM but
            // hides the invoice.
            return !Dok.Bufor && ((Dok.Definicja.Symbol == "ZO" && Dok.Nadrzędne[TypRelacjiHandlowej.Zamówienie] != null) || 
                                  (Dok.Definicja.Symbol == "DD" && Dok.Nadrzędne[TypRelacjiHandlowej.Zamówienie] != null && Dok.Nadrzędne[TypRelacjiHandlowej.Zamówienie].Nadrzędne[TypRelacjiHandlowej.Zamówienie] != null));
        }
        #endregion

        #region Archiwum
        [Action("Archiwum", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public void Archiwum()
        {
            // PozycjeZamowien is rebuilt on every read here, including once more for each use
            // inside the block.
            if (PozycjeZamowien != null && PozycjeZamowien.Length > 0)
            {
                // The flags are written in a separate session created from the first line's login.
                using (Session session = PozycjeZamowien[0].Session.Login.CreateSession(false, false))
                {

                    // The edits are made inside a transaction opened by Logout(true) on the new
                    // session.
                    using (ITransaction t = session.Logout(true))
                    {

                        foreach (PozycjaDokHandlowego pozycja in PozycjeZamowien)
                        {
                            // Each line is looked up by ID in the new session before it is marked,
                            // because the context line belongs to a different session.
                            PozycjaDokHandlowego poz = HandelModule.GetInstance(session).PozycjeDokHan[pozycja.ID];
                            poz.Features["Archiwalna"] = true;
                        }
                        // The transaction is committed before the session is saved; the save is
                        // what stores the Archiwalna flags.
                        t.CommitUI();
                    }

                    session.Save();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Pozycja dokumentu - ZF lub ZO
    /// </summary>
    public class PozycjaZamInfoWorker
    {
        [Context]
        public PozycjaDokHandlowego Pozycja { get; set; }

        /// <summary>
        /// A line's kind is decided only by its document's symbol; "ZF" and "ZO" are the only two
        /// recognised.
        /// </summary>
        public bool isZF { get { return Pozycja.Dokument.Definicja.Symbol == "ZF"; } }
        public bool isZO { get { return Pozycja.Dokument.Definicja.Symbol == "ZO"; } }
        /// <summary>
        /// For a ZF line, this is its child order line, or null if none exists yet. For any other
        /// line it is the line itself, so the ZO-based lookups below also work from non-ZO lines.
        /// </summary>
        public PozycjaDokHandlowego PozycjaZO
        {
            get
            {
                if (isZF)
                {
                    if (Pozycja.Podrzędne[TypRelacjiHandlowej.Zamówienie] != null)
                    {
                        return Pozycja.Podrzędne[TypRelacjiHandlowej.Zamówienie];
                    }
                    else
                        return null;
                }
                else return Pozycja;

            }
        }

        /// <summary>
        /// Mirror of PozycjaZO: a ZO line returns its parent order line or null, and any other line
        /// returns itself.
        /// </summary>
        public PozycjaDokHandlowego PozycjaZF
        {
            get
            {
                if (isZO)
                {
                    if (Pozycja.Nadrzędne[TypRelacjiHandlowej.Zamówienie] != null)
                    {
                        return Pozycja.Nadrzędne[TypRelacjiHandlowej.Zamówienie];
                    }
                    else
                        return null;
                }
                else return Pozycja;

            }
        }

        #region Status
        /// <summary>
        /// Values are grouped in ranges that StatusKolorFn colours together: 10–14, 15–19, 20–29,
        /// 30–39 and above 40.
        /// </summary>
        public enum StatuPozycjiZamowien
        {
            Bufor = 0,
            Zamowione = 1,
            PrzekazaneDoCentrali = 2,
            ZatwierdzoneCentrala = 3,
            ZlecenieProdukcyjne = 10,
            WydrukowaneZlecenie = 11,
            wRozliczeniu = 15,
            Rozliczone = 16,
            NaStanie = 20,
            Usługa = 22,
            Zarezerowane = 21,
            NaStanieCentrala = 25,

            WZ = 30,
            MM = 31,
            Faktura = 41,

            Brak = 99,

        }


        /// <summary>
        /// The checks run in a fixed order and the first match wins, so later states hide earlier
        /// ones. Because PozycjaFV is reached only through PozycjaWZ, an invoiced line reports
        /// Faktura and never WZ.
        /// </summary>
        public StatuPozycjiZamowien StatusProdukcja

        {
            get
            {
                if (Pozycja.Dokument.Bufor) return StatuPozycjiZamowien.Bufor;
                if (PozycjaFV != null) return StatuPozycjiZamowien.Faktura;
                if (PozycjaWZ != null) return StatuPozycjiZamowien.WZ;
                // For a ZF line, branch stock must be strictly greater than the line quantity.
                // Example: 5 in stock for 5 ordered does not match here.
                if (isZF && StanMagazynowyFiia.Value > Pozycja.Ilosc.Value) return StatuPozycjiZamowien.NaStanie;

                if (PozycjaMM != null) return StatuPozycjiZamowien.MM;
                if (Pozycja.Towar.Typ == Soneta.Towary.TypTowaru.Usługa) return StatuPozycjiZamowien.Usługa;
                if (PozycjaRezerwacja != null) return StatuPozycjiZamowien.Zarezerowane;
                // Here equal stock is enough. ZO lines report NaStanie and other lines
                // NaStanieCentrala. StanMagazynowy can be narrowed for production lines, as
                // described on that property.
                if (StanMagazynowy.Value >= Pozycja.Ilosc.Value) return isZO ? StatuPozycjiZamowien.NaStanie : StatuPozycjiZamowien.NaStanieCentrala;
                // ZO lines not flagged ZlecajNaProdukcje stop here as Brak, so the production
                // states below are reached only by flagged ZO lines or by non-ZO lines.
                if (isZO && !((bool)Pozycja.Features["ZlecajNaProdukcje"])) return StatuPozycjiZamowien.Brak;
                if (PozycjaPWP != null) return StatuPozycjiZamowien.Rozliczone;
                if (PozycjaRozliczenie != null) return StatuPozycjiZamowien.wRozliczeniu;

                // A production order line counts as WydrukowaneZlecenie when its document has a
                // WydrukOperator value for today's date. Any exception while reading that value
                // falls back to ZlecenieProdukcyjne.
                if (PozycjaZlecp != null)
                {
                    try
                    {
                        var dokumentZlecenieProdukcyjne = PozycjaZlecp.Dokument;
                        if (dokumentZlecenieProdukcyjne.Features["WydrukOperator", Date.Today] != null)
                            return StatuPozycjiZamowien.WydrukowaneZlecenie;
                        else
                            return StatuPozycjiZamowien.ZlecenieProdukcyjne;
                    }
                    catch
                    {
                    }
                    return StatuPozycjiZamowien.ZlecenieProdukcyjne;
                }

                // ZF lines whose ZO exists are split by whether that ZO is still in the buffer. A
                // confirmed ZO gives ZatwierdzoneCentrala, and a ZO still in the buffer gives
                // PrzekazaneDoCentrali.
                if (isZF && PozycjaZO != null && !PozycjaZO.Dokument.Bufor)
                    return StatuPozycjiZamowien.ZatwierdzoneCentrala;

                if (isZF && PozycjaZO != null)
                    return StatuPozycjiZamowien.PrzekazaneDoCentrali;


                return StatuPozycjiZamowien.Zamowione;
            }




        }

        public DataAppearance GetAppearanceStatusProdukcja()
        {
            var appearance = new DataAppearance();
            appearance.SetBackColorFromName(StatusKolor);
            return appearance;
        }

        public string StatusKolor
        {
            get
            {
                return StatusKolorFn(StatusProdukcja);
            }
        }

        /// <summary>
        /// Maps a status to a colour string by its numeric range. The value 40 and anything from 0
        /// to 9 other than Bufor and Zamowione fall to the default. Example: Brak (99) and Faktura
        /// (41) both take the "above 40" branch.
        /// </summary>
        public static string StatusKolorFn(StatuPozycjiZamowien statusProd)
        {
            switch ((int)statusProd)
            {
                case (int)StatuPozycjiZamowien.Bufor:
                    return " #FF60C0";
                case (int)StatuPozycjiZamowien.Zamowione:
                    return "#B10000";
                // Covers ZlecenieProdukcyjne and WydrukowaneZlecenie.
                case int n when (n >= (int)StatuPozycjiZamowien.ZlecenieProdukcyjne && n < (int)StatuPozycjiZamowien.wRozliczeniu):
                    return "#FF6020";
                case int n when (n >= (int)StatuPozycjiZamowien.wRozliczeniu && n < (int)StatuPozycjiZamowien.NaStanie):
                    return "#804020";
                // Covers NaStanie, Zarezerowane, Usługa and NaStanieCentrala.
                case int n when (n >= (int)StatuPozycjiZamowien.NaStanie && n < (int)StatuPozycjiZamowien.WZ):
                    return "#006020";
                case int n when (n >= (int)StatuPozycjiZamowien.WZ && n < 40):
                    return "#000070";
                case int n when n > 40:
                    return "#303040";
                case int n when (n<0):
                    return "#B0B0B0";
                default:
                    return "#000000";
            }
        }

        #endregion


        public string KolorTowar
        {
            get
            {
                // The colour comes from DachyKartotekaWorker for the line's product.
                return new DachyKartotekaWorker() { Towar = Pozycja.Towar }.KolorTowar;
            }
        }
        /// <summary>
        /// Three-way colour: zero stock, then stock below the line quantity, then enough stock.
        /// Example: 3 ordered with 2 in stock gives the second colour.
        /// </summary>
        public string BgKolorolorStan
        {
            get
            {
                if (StanMagazynowy == Quantity.Zero)
                    return "#CF5050";
                if (Pozycja.Ilosc > StanMagazynowy)
                    return "#FFA0A0";
                return "#0A8000";

            }
        }
        public string KolorTermin
        {
            get
            {
                // The delivery date is taken from the document, not from the line.
                Soneta.Types.Date dt = Pozycja.Dokument.Dostawa.Termin;
                if (dt != Soneta.Types.Date.Empty)
                {
                    // Days remaining until the date. Zero or negative, meaning today or overdue,
                    // gives the first colour, and 1 to 4 days gives the second. Example: a date 3
                    // days ahead gives dni = 3. A missing date always keeps the default colour.
                    int dni = dt - Date.Today;
                    if (dni < 1)
                        return "#CF5050";
                    if (dni < 5)
                        return "#FFA0A0";

                }
                return "#FFFFFF";

            }
        }

        #region Stan magazynu
        /// <summary>
        /// The warehouse of the ZF document. For any non-ZO line, PozycjaZF is the line itself, so
        /// this is that line's own document warehouse.
        /// </summary>
        public Soneta.Magazyny.Magazyn MagazynFilia { get { if (PozycjaZF != null) return PozycjaZF.Dokument.Magazyn; else return null; } }
        /// <summary>
        /// Unit price as value divided by quantity, with zero quantity returning 0 instead of
        /// dividing. When an invoice exists, its line is used. Example: 1200 over 4 units gives
        /// 300.
        /// </summary>
        public decimal CenaSprInfo
        {

            get
            {
                if (Pozycja.Ilosc.Value != 0)
                {

                    if (FV != null)
                        return PozycjaFV.WartośćFakturowa / (decimal)PozycjaFV.Ilosc.Value;
                    return Pozycja.WartośćFakturowa / (decimal)Pozycja.Ilosc.Value;
                }
                return Decimal.Zero;
            }
        }
        public Soneta.Magazyny.Magazyn MagazynRozchodow
        {
            get
            {
                // The product code prefix is matched case-insensitively by upper-casing. Waste
                // products use RozliczenieExtender.MAG_ODPADOW, raw materials use "MWG", and
                // everything else uses "MH".
                if (Pozycja.Towar.Kod.ToUpper().StartsWith("ODPAD.")) 
                    return Soneta.Magazyny.MagazynyModule.GetInstance(Pozycja.Session).Magazyny.WgSymbol[RozliczenieExtender.MAG_ODPADOW];
                else if (Pozycja.Towar.Typ == Soneta.Towary.TypTowaru.Surowiec)
                    return Soneta.Magazyny.MagazynyModule.GetInstance(Pozycja.Session).Magazyny.WgSymbol["MWG"];

                return Soneta.Magazyny.MagazynyModule.GetInstance(Pozycja.Session).Magazyny.WgSymbol["MH"];

            }
        }

        public ZamowieniaParms.StanMagazynuWybor JestNaStanie
        {
            get
            {
                // Both tests require stock strictly greater than the quantity, so equal stock
                // returns Brak here even where StatusProdukcja reports NaStanie.
                if (isZF && StanMagazynowyFiia.Value > Pozycja.Ilosc.Value) 
                    return ZamowieniaParms.StanMagazynuWybor.NaStanie;
                else if (isZO && StanMagazynowy.Value > Pozycja.Ilosc.Value)
                    return ZamowieniaParms.StanMagazynuWybor.NaStanie;
                return ZamowieniaParms.StanMagazynuWybor.Brak;
            }
        }
       
        public Quantity StanMagazynowy
        {
            get
            {
                // Total stock of the product in the warehouse chosen by MagazynRozchodow.
                var stan = new Soneta.Magazyny.StanMagazynuWorker() { Magazyn = MagazynRozchodow, Towar = Pozycja.Towar }.StanRazem;
                // For lines flagged ZlecajNaProdukcje with positive stock, only the quantity of
                // this line's own receipt line counts, or zero without one. Example: 50 in stock
                // with no receipt gives zero. Zero or negative stock is returned unchanged.
                if ((bool)Pozycja.Features["ZlecajNaProdukcje"])
                {
                 if (stan.Value > 0)
                 {
                    if (PozycjaPWP != null)
                    {
                        return PozycjaPWP.Ilosc;
                    }
                    else
                    {
                        return Quantity.Zero;
                    }

                }
            }
               return stan;
            }
        }


        public DataAppearance GetAppearanceStanMagazynowy()
        {
            var appearance = new DataAppearance();
            appearance.SetBackColorFromName(BgKolorolorStan);
            return appearance;
        }

        /// <summary>
        /// Branch stock applies only to ZF lines, read from the ZF document's warehouse. Every
        /// other line returns zero.
        /// </summary>
        public Quantity StanMagazynowyFiia
        {
            get
            {
                if (isZF)
                {
                    return new Soneta.Magazyny.StanMagazynuWorker() { Magazyn = MagazynFilia, Towar = Pozycja.Towar }.StanRazem;
                }
                else
                    return Quantity.Zero;
            }
        }
        #endregion

        #region Rezerwacja
        /// <summary>
        /// Reservation, DD, MM and production order lines are all children of the ZO line, so a ZF
        /// line without a ZO has none of them.
        /// </summary>
        public PozycjaDokHandlowego PozycjaRezerwacja
        {
            get
            {
                if (PozycjaZO != null)
                {
                    return PozycjaZO.Podrzędne["Rezerwacja"].Pozycja;
                }
                return null;
            }
        }
        public Soneta.Handel.DokumentHandlowy Rezerwacja
        {
            get
            {
                if (PozycjaRezerwacja != null)
                {
                    return PozycjaRezerwacja.Dokument;
                }
                return null;
            }
        }
        #endregion

        #region WZ
        /// <summary>
        /// The issue line is read from the line itself rather than from its ZO, unlike the lookups
        /// above.
        /// </summary>
        public PozycjaDokHandlowego PozycjaWZ
        {
            get
            {

                return Pozycja.Podrzędne["Wydanie"].Pozycja;

            }
        }

        public DokumentHandlowy WZ
        {
            get
            {
                if (PozycjaWZ != null)
                {
                    return PozycjaWZ.Dokument;
                }
                return null;
            }
        }
        #endregion

        #region Faktura
        /// <summary>
        /// The invoice is reached through the issue line, so a line without an issue never reports
        /// an invoice.
        /// </summary>
        public PozycjaDokHandlowego PozycjaFV
        {
            get
            {
                if (PozycjaWZ != null)
                {
                    return PozycjaWZ.Podrzędne["Faktura"].Pozycja;
                }
                return null;
            }
        }
        public DokumentHandlowy FV
        {
            get
            {
                if (PozycjaFV != null)
                {
                    return PozycjaFV.Dokument;
                }
                return null;
            }
        }
        #endregion

        #region DD
        public PozycjaDokHandlowego PozycjaDD
        {
            get
            {
                if (PozycjaZO != null)
                {
                    return PozycjaZO.Podrzędne["Dowód dostawy"].Pozycja;
                }
                return null;
            }
        }
        public DokumentHandlowy DD
        {
            get
            {
                if (PozycjaDD != null)
                {
                    return PozycjaDD.Dokument;
                }
                return null;
            }
        }
        #endregion

        #region Zlecenie
        public PozycjaDokHandlowego PozycjaZlecp
        {
            get
            {
                if (PozycjaZO != null)
                {
                    return PozycjaZO.Podrzędne["Zlecenie"].Pozycja;
                }
                return null;
            }
        }
        public DokumentHandlowy Zlecenie
        {
            get
            {
                if (PozycjaZlecp != null)
                {
                    return PozycjaZlecp.Dokument;
                }
                return null;
            }
        }
        #endregion

        #region Rozliczenie
        /// <summary>
        /// The settlement is a child of the production order line. Any exception during the lookup
        /// is swallowed and returns null.
        /// </summary>
        public PozycjaDokHandlowego PozycjaRozliczenie
        {
            get
            {
                try
                {
                    if (PozycjaZlecp != null)
                    {
                        return PozycjaZlecp.Podrzędne["Rozliczenie"].Pozycja;
                    }
                }
                catch
                {
                }
                return null;

            }
        }
        public DokumentHandlowy ROZ
        {
            get
            {
                if (PozycjaRozliczenie != null)
                {
                    return PozycjaRozliczenie.Dokument;
                }
                return null;
            }
        }

        [Action("Pokaż ROZ", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public DokumentHandlowy PokazRozliczenie()
        {
            return ROZ;
        }

        public static bool IsVisiblePokazRozliczenie(PozycjaDokHandlowego poz)
        {
            // A temporary worker is built for the given line, so the action appears only where a
            // settlement line can be found.
            var pozIn = new PozycjaZamInfoWorker() { Pozycja = poz };
            return pozIn.PozycjaRozliczenie != null;
        }
        #endregion

        #region  Polecenie magazynowe
        public PozycjaDokHandlowego PozycjaMM
        {
            get
            {
                if (PozycjaZO != null)
                {
                    return PozycjaZO.Podrzędne["Przesunięcie"].Pozycja;
                }
                return null;
            }
        }
        public DokumentHandlowy MM
        {
            get
            {
                if (PozycjaMM != null)
                {
                    return PozycjaMM.Dokument;
                }
                return null;
            }
        }
        /// <summary>
        /// The line linked to the MM line through the MagazynyMagazynSource relation.
        /// </summary>
        public PozycjaDokHandlowego PozycjaMMP
        {
            get
            {
                if (PozycjaMM != null)
                {
                    return PozycjaMM.Podrzędne[TypRelacjiHandlowej.MagazynyMagazynSource];
                }
                return null;
            }
        }
        #endregion



        #region Przyjęcie
        /// <summary>
        /// The receipt line is a child of the settlement line. Exceptions are swallowed as in
        /// PozycjaRozliczenie, which StanMagazynowy and StatusProdukcja depend on.
        /// </summary>
        public PozycjaDokHandlowego PozycjaPWP
        {
            get
            {
                try
                {
                    if (PozycjaRozliczenie != null)
                    {
                        return PozycjaRozliczenie.Podrzędne["Przyjęcie"].Pozycja;
                    }
                }
                catch { }

                return null;
            }
        }
        public DokumentHandlowy PWP
        {
            get
            {
                if (PozycjaPWP != null)
                {
                    return PozycjaPWP.Dokument;
                }
                return null;
            }
        }
        /// <summary>
        /// Works at document level: the "Rozchód" child of the settlement document, not of a single
        /// line.
        /// </summary>
        public DokumentHandlowy RWP
        {
            get
            {
                if (PozycjaRozliczenie != null)
                {
                    return PozycjaRozliczenie.Dokument.Podrzędne["Rozchód"].Dokument;
                }
                return null;
            }
        }
        #endregion



        #region Zaliczka
        public DokumentHandlowy Zaliczka
        {
            get
            {
                // The advance invoice is a child of the whole document, so every line of that
                // document returns the same one.
                return Pozycja.Dokument.Podrzędne["Faktura zaliczkowa"].Dokument;
            }
        }

        #endregion


    }
}
