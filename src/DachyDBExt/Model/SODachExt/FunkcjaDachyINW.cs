/*
 * Creates an inventory document (symbol INW) in the chosen warehouse and fills its lines from
 * stock resources. Funkcja adds one position per selected Towar in a single edit transaction and
 * commits it. WybierzZasoby then walks the document's positions and marks every resource of each
 * position as taken, in its full available quantity. It then runs the handler returned by
 * WybierzDostawe to apply that selection, and the new document is returned.
 */
using Soneta.Handel;
using Soneta.Business;
using Soneta.Towary;
using Soneta.Magazyny;
using Soneta.Handel.Dostawy;

namespace DachyExt
{
    public class FunkcjaINWDostawami
    {
        [Context]
        public Context Cx { get; set; }
        [Context]
        public Towar[] Towary { get; set; }

        [Context]
        public Magazyn Magazyn { get; set; }
        [Action("Inwentaryzacja dostawami", ActionTarget.ToolbarWithText, Mode = ActionMode.Progress)]
        public DokumentHandlowy Funkcja()
        {
            DokumentHandlowy dokument = null;
            // The document and its positions are committed here, before any resource is picked for
            // them.
            using (var t = Cx.Session.Logout(true))
            {
                DokumentHandlowy nDok = new DokumentHandlowy();
                HandelModule hand = HandelModule.GetInstance(Cx.Session);
                nDok.Definicja = hand.DefDokHandlowych.WgSymbolu["INW"];
                nDok.Magazyn = Magazyn;
                hand.DokHandlowe.AddRow(nDok);
                dokument = nDok;
                foreach (Towar tow in Towary)
                {
                    PozycjaDokHandlowego poz = new PozycjaDokHandlowego(nDok);
                    hand.PozycjeDokHan.AddRow(poz);
                    poz.Towar = tow;

                }
                t.CommitUI();
            }

            WybierzZasoby(Cx, dokument);
            return dokument;
        }

        private static void WybierzZasoby(Context context, DokumentHandlowy dok)
        {
            DostawaWorker dos = new DostawaWorker(context);


            // One DostawaWorker is reused for all positions. Setting Pozycja points it at the next
            // position's resources.
            foreach (PozycjaDokHandlowego poz in dok.Pozycje)
            {
                dos.Pozycja = poz;
                
                foreach (Zasob zas in dos.Zasoby)
                {
                    using (var t = zas.Session.Logout(true))
                    {
                        // Each resource gets its own worker and its own edit transaction, and each
                        // is committed separately.
                        Soneta.Magazyny.Dostawy.DostawaWorker dostawa = (Soneta.Magazyny.Dostawy.DostawaWorker)context.CreateObject(null, typeof(Soneta.Magazyny.Dostawy.DostawaWorker), zas);
                        dostawa.Pobrano = true;
                        dostawa.Ilość = dostawa.IloscDostepna;
                        dostawa.Info.ZasobInfo.FocusedZasob = zas;
                        t.Commit();
                    }
                }

                // The returned handler is invoked only after every resource of the position has
                // been marked.
                QueryContextInformation qinfo = (QueryContextInformation)dos.WybierzDostawe();
                qinfo.GetHandler().DynamicInvoke();
            }
        }
    }
}
