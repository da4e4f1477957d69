/*
 * Creates one task of a fixed definition from the selected trade documents and links each document
 * to it through a new CRM document row. Rows are numbered in selection order. All rows are added
 * inside one transaction opened on the first document's session, which is committed before the
 * task is returned.
 */
using Soneta.Business;
using Soneta.Handel;
using Soneta.Zadania;
using System;
using static Soneta.Zadania.ZadaniaModule;

namespace DachyExt
{
    public class DowodDostawyTransportWorker
    {
        [Context]
        public DokumentHandlowy[] DowodyDostaw { get; set; }
        [Action("Twórz specyfikacje",
            Target = ActionTarget.LocalMenu)]
        public Zadanie TworzSpecyfikacje()
        {
            // Everything uses the first selected document's session, so an empty selection throws
            // before anything is created.
            ZadaniaModule zm = ZadaniaModule.GetInstance(DowodyDostaw[0].Session);
            Zadanie nowyTrans = new Zadanie();
            using (ITransaction tr = DowodyDostaw[0].Session.Logout(true))
            {
               
                nowyTrans.Definicja = zm.DefZadan.WgSymbolu[TransportyViewInfo.Trans_DEF];
                zm.Zadania.AddRow(nowyTrans);
                int kol = 1;
                foreach (DokumentHandlowy dok in DowodyDostaw)
                {
                    DokumentCRM nowyDokRow = new DokumentCRM();
                    zm.DokumentyCRM.AddRow(nowyDokRow);
                    nowyDokRow.Dokument = dok;
                    nowyDokRow.Zadanie = nowyTrans;
                    // The counter starts at 1, so three selected documents get 1, 2 and 3 in array
                    // order.
                    nowyDokRow.Features["SpecKolejnosc"] = kol;
                    kol++;
                }
               
                tr.CommitUI();
            }
            return nowyTrans;
        }

    }
}
