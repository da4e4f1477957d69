/*
 * Corrects the value of a document with symbol PWP by creating a correction document. KorygujPWP
 * starts from a settlement document. It sums the purchase-price value of its RWP child documents
 * and takes its PWP and PWO children. It creates a correction only when the remaining difference
 * exceeds 10 percent of the RWP total. KorygujPWPKoszt treats ROZ itself as the document to
 * correct and always asks for a correction. Both methods obtain the correction from
 * IRelacjeService, then date it, set each position's net value from PozycjaRozliczeniaWorker and
 * approve it, all in one edit transaction.
 */
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Types;
using EnovaDocumentLib;
using Soneta.Magazyny;
using Soneta.Magazyny.Dostawy;
using Soneta.CRM;
using DachyDBExt;
using Soneta.Zadania;

namespace DachyExt
{
    public class KorektaRozliczeniaPWP
    {
        [Context]
        public DokumentHandlowy ROZ { get; set; }

        /// <summary>
        /// Date.Empty means the correction takes the date of the corrected document.
        /// </summary>
        [Context]
        public Date DataKokrekty { get; set; }

        [Action("Narzędzia/Koryguj PWP", ActionTarget.ToolbarWithText, Mode = ActionMode.Progress)]
        public DokumentHandlowy KorygujPWP()
        {
            decimal RWPWart = 0;
            DokumentHandlowy PWP = null;
            DokumentHandlowy PWPKoszt = null;
            DokumentHandlowy korekta = null;

            // RWP values accumulate across children. If several PWP or PWO children exist, the
            // last one enumerated is used.
            foreach (DokumentHandlowy dok in ROZ.Podrzędne)
            {
                if (dok.Definicja.Symbol == "RWP")
                    RWPWart = RWPWart + dok.WartośćWCenieZakupu;

                if (dok.Definicja.Symbol == "PWP")
                    PWP = dok;

                if (dok.Definicja.Symbol == "PWO")
                    PWPKoszt = dok;
            }
            // Without a PWP, or with an RWP total of zero, nothing is created and null is
            // returned. The zero check also keeps the percentage division below from dividing by
            // zero.
            if (PWP != null && RWPWart != 0)
            {
                decimal PWPWart = PWP.WartośćWCenieZakupu;
                // Once PWP has already been corrected, the stock value of its latest correction
                // replaces the original value as the baseline.
                if (PWP.DokumentKorygującyOstatni != null)
                    PWPWart = PWP.DokumentKorygującyOstatni.WartośćMagazynowa;

                decimal deltaWarosci = RWPWart - PWPWart;

                if (PWPKoszt != null)
                    deltaWarosci = deltaWarosci - PWPKoszt.WartośćWCenieZakupu;


                // Example: RWP 1000 and PWP 850 with no PWO give a difference of 150, which is 15
                // percent, so a correction is made. With a PWO worth 100 the difference falls to
                // 50, which is 5 percent, and nothing is done.
                if (Math.Abs((deltaWarosci / RWPWart) * 100) > 10)
                {
                    IRelacjeService serviceKorekta = (IRelacjeService)PWP.Session.GetService(typeof(IRelacjeService));
                    DokumentHandlowy[] dokKorektyTab = serviceKorekta.NowaKorekta(new DokumentHandlowy[] { PWP }).ToArray();
                    // If the service returns no correction, null is returned.
                    if (dokKorektyTab.Length > 0)
                    {
                        korekta = dokKorektyTab[0];

                        using (ITransaction t = ROZ.Session.Logout(true))
                        {
                            if (DataKokrekty == Date.Empty)
                            {
                                korekta.Data = PWP.Data;
                                korekta.DataOperacji = PWP.Data;
                            }
                            else
                            {
                                korekta.Data = DataKokrekty;
                                korekta.DataOperacji = DataKokrekty;
                            }

                            // Each position's net value is set to the value
                            // PozycjaRozliczeniaWorker calculates for it, and it is written only
                            // when the two differ.
                            foreach (PozycjaDokHandlowego pok in korekta.Pozycje)
                            {
                                PozycjaRozliczeniaWorker pr = new PozycjaRozliczeniaWorker();
                                pr.Pozycja = pok;
                                if (pok.NettoCy != pr.WartoscNettoDokCalc)
                                    pok.NettoCy = pr.WartoscNettoDokCalc;
                            }
                            // Approval is set inside the same transaction, so the correction is
                            // committed already approved.
                            korekta.Stan = StanDokumentuHandlowego.Zatwierdzony;
                            t.CommitUI();
                        }
                    }
                }
            }
                       
            return korekta;
        }

        [Action("Narzędzia/Koryguj PWP Koszt", ActionTarget.ToolbarWithText, Mode = ActionMode.Progress)]
        public DokumentHandlowy KorygujPWPKoszt()
        {
            decimal RWPWart = 0;
            // If no correction is created, the method returns ROZ itself rather than null.
            DokumentHandlowy PWP = ROZ;
            DokumentHandlowy korekta = ROZ;

            if (PWP != null)
            {
                decimal PWPKosztWart = PWP.WartośćWCenieZakupu;

                IRelacjeService serviceKorekta = (IRelacjeService)PWP.Session.GetService(typeof(IRelacjeService));
                DokumentHandlowy[] dokKorektyTab = serviceKorekta.NowaKorekta(new DokumentHandlowy[] { PWP }).ToArray();
                if (dokKorektyTab.Length > 0)
                {
                    korekta = dokKorektyTab[0];

                    using (ITransaction t = ROZ.Session.Logout(true))
                    {
                        if (DataKokrekty == Date.Empty)
                        {
                            korekta.Data = PWP.Data;
                            korekta.DataOperacji = PWP.Data;
                        }
                        else
                        {
                            korekta.Data = DataKokrekty;
                            korekta.DataOperacji = DataKokrekty;
                        }

                        foreach (PozycjaDokHandlowego pok in korekta.Pozycje)
                        {
                            PozycjaRozliczeniaWorker pr = new PozycjaRozliczeniaWorker();
                            pr.Pozycja = pok;
                            // Here positions are set to the worker's _korektaKosztyWartosc instead
                            // of WartoscNettoDokCalc.
                            if (pok.NettoCy != pr._korektaKosztyWartosc)
                                pok.NettoCy = pr._korektaKosztyWartosc;
                        }
                        korekta.Stan = StanDokumentuHandlowego.Zatwierdzony;
                        t.CommitUI();
                    }
                }
            }


            return korekta;
        }
    }
}
