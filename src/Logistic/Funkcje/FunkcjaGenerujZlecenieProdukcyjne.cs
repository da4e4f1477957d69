/*
 * Generates production orders from the positions of a sales document. Funkcja picks the positions
 * that qualify and calls TworzZlecpDlaPozycji once for each of them. For each position,
 * TworzZlecpDlaPozycji opens its own session, creates an empty ZLECP document and fills it through
 * the document relation service. That service's position callback, WybierzDostepne, has no direct
 * access to the current position, so the position is passed through the thread-static field
 * pozBiezaca. The field must be set before DolaczPodrzednyIndywidualny runs and cleared after it
 * returns.
 */
namespace DachyExt
{
    using Soneta.Business;
    using Soneta.Core;
    using Soneta.Handel;
    using Soneta.Handel.RelacjeDokumentow.Api;
    using Soneta.Magazyny;
    using Soneta.Towary;
    using Soneta.Types;

    public class FunkcjaGenerujZlecenieProdukcyjne
    {
        /// <summary>
        /// Holds the position being processed while the relation service runs. It is per thread, so
        /// two threads generating orders at the same time do not see each other's position. It is
        /// non-null only between the lines that set it and clear it in TworzZlecpDlaPozycji.
        /// </summary>
        [System.ThreadStatic]
        private static PozycjaDokHandlowego pozBiezaca;

        [Context]
        public DokumentHandlowy Dokument { get; set; }

        [Action("Generuj zlecenia produkcyjne", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public void Funkcja()
        {
            DachyKartotekaWorker kartoteka = new();
            foreach (PozycjaDokHandlowego poz in Dokument.Pozycje)
            {
                // Positions that already have a Dostawa are skipped.
                if (poz.Dostawa == null)
                {
                    kartoteka.Towar = poz.Towar;
                    // An order is generated only for the four listed card types, and only when the
                    // position's ZlecajNaProdukcje feature is true. Each qualifying position gets
                    // its own separate ZLECP document.
                    if ((kartoteka.Typ == DachyKartotekaWorker.TypKaroteki.Normalna ||
                        kartoteka.Typ == DachyKartotekaWorker.TypKaroteki.Obróbka ||
                        kartoteka.Typ == DachyKartotekaWorker.TypKaroteki.ObróbkaUsługa ||
                        kartoteka.Typ == DachyKartotekaWorker.TypKaroteki.Parapet) &&
                        (bool)poz.Features["ZlecajNaProdukcje"])
                    {
                        TworzZlecpDlaPozycji(poz);
                    }
                }

            }

        }

        public static DokumentHandlowy TworzZlecpDlaPozycji(PozycjaDokHandlowego pozycja)
        {
            DokumentHandlowy dok = null;
            // A separate session is used so that the new order and the position edits are saved
            // together by session.Save below, apart from the caller's session.
            using (Session session = pozycja.Session.Login.CreateSession(false, false))
            {
                HandelModule hm = HandelModule.GetInstance(session);
                // Reloads the position by ID so that the edits below belong to the new session.
                PozycjaDokHandlowego poz = hm.PozycjeDokHan[pozycja.ID];

                // Tworzymy zlecenie produkcyjne
                using (ITransaction trans = session.Logout(true))
                {
                    // Appends to the existing NrPartii value with no separator before the document
                    // number. For example, "A" with number "ZO/5" and contractor code "K1" becomes
                    // "AZO/5 - K1".
                    poz.Features["NrPartii"] = poz.Features["NrPartii"] + poz.Dokument.NumerPelnyZapisany + " - " + poz.Dokument.Kontrahent.Kod;

                    // Rezerwowac is false only when the contractor code equals the literal shown;
                    // it is true for every other code.
                    poz.Features["Rezerwowac"] = poz.Dokument.Kontrahent.Kod != "BRAMENO";

                    dok = new DokumentHandlowy();
                    dok.Definicja = hm.DefDokHandlowych.WgSymbolu["ZLECP"];
                    dok.Magazyn = MagazynyModule.GetInstance(session).Magazyny.WgSymbol["MP"];
                    // The document must be added and committed before the relation service can
                    // select it as the target.
                    hm.DokHandlowe.AddRow(dok);
                    trans.CommitUI();
                }

                pozBiezaca = poz;
                // The document-selection callback always returns the new dok, so positions are
                // attached to that order and not to any other.
                IRelacjeService svc = (IRelacjeService)dok.Session.GetService(typeof(IRelacjeService));
                HandlerSet handler = new()
                {
                    WybierzDokumentyCallback = p => p.DokumentWybrany = dok,
                    WybierzPozycjeCallback = WybierzDostepne
                };

                svc.DolaczPodrzednyIndywidualny(new DokumentHandlowy[] { poz.Dokument }, "Zlecenie", null, handler);
                pozBiezaca = null;


                using (ITransaction trans = session.Logout(true))
                {
                    // The order is approved in a second transaction, after its positions have been
                    // attached.
                    dok.Stan = StanDokumentuHandlowego.Zatwierdzony;
                    trans.CommitUI();
                }

                session.Save();


            }

            return dok;

        }

        private static void WybierzDostepne(DokumentDocelowy docelowy)
        {
            RelacjaPozycjiWorker kopiowanie = new() { Docelowy = docelowy };
            foreach (PozycjaDokHandlowego pozycja in docelowy.Pozycje)
            {
                kopiowanie.Pozycja = pozycja;
                // A position is copied only if it is the current one and still has a positive
                // remaining quantity. Every other position gets zero, so each order takes exactly
                // one position, in full.
                kopiowanie.Kopiuj = kopiowanie.Pozostało.IsPlus && pozycja.ID == pozBiezaca.ID;
                if (kopiowanie.Kopiuj)
                    kopiowanie.Ilość = kopiowanie.Pozostało;
                else
                    kopiowanie.Ilość = Quantity.Zero;

            }
        }

        /// <summary>
        /// Returns true only for documents that are not in the buffer and whose definition symbol
        /// is ZO.
        /// </summary>
        public static bool IsVisibleFunkcja(DokumentHandlowy dokument)
        {
            return (!dokument.Bufor && dokument.Definicja.Symbol == "ZO");
        }
    }




}
