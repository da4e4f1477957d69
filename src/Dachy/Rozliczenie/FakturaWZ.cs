/*
 * Adds a toolbar action to a sales document that creates a new trade document in the same
 * warehouse, copies the contractor, links it back through the "PrzypisanyDo" feature and returns
 * it. The action is offered only for sales documents still in the buffer.
 */
using System;
using Soneta.Business;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Kadry;
using Soneta.Towary;
using Soneta.Handel.DaneHandlowe;

namespace DachyExt
{
    public class FunkcjaDodajWZdoFV
    {
        [Context]
        public DokumentHandlowy FV { get; set; }

        [Action("Dodaj WZ do FV", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public DokumentHandlowy Funkcja()
        {
            DokumentHandlowy nowy = null;
            // The new document is created and committed inside one transaction.
            using (ITransaction t = this.FV.Session.Logout(true))
            {
                nowy = new DokumentHandlowy();
                HandelModule ha = HandelModule.GetInstance(FV.Session);
                DefDokHandlowego dwz = ha.DefDokHandlowych.WgSymbolu["WZW"];
                // A warehouse whose symbol starts with "F", such as "FMAG", gets the "WZF"
                // definition; any other warehouse keeps "WZW".
                if (FV.Magazyn.Symbol.StartsWith("F"))
                    dwz = ha.DefDokHandlowych.WgSymbolu["WZF"];
                nowy.Magazyn = FV.Magazyn;
                nowy.Definicja = dwz;
                ha.DokHandlowe.AddRow(nowy);

                nowy.Kontrahent = FV.Kontrahent;
                nowy.Features["PrzypisanyDo"] = FV;

                t.CommitUI();
            }

            return nowy;
        }

        public static bool IsVisibleFunkcja(DokumentHandlowy dokument)
        {
            // Both conditions must hold, so an approved sales document or a buffered purchase
            // document hides the action.
            return dokument.Bufor && dokument.Definicja.Kategoria == KategoriaHandlowa.Sprzedaż;
        }
    }



}
