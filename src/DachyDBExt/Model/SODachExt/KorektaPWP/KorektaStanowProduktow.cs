/*
 * Runs two bulk actions over every good of type Produkt, evaluated at Parms.DataStanu.
 * TworzPrzecene finds each PWP document that is the original receipt of stock still held on that
 * date. It corrects each one through KorektaRozliczeniaPWP.KorygujPWPKoszt in its own session,
 * collecting failures instead of stopping. TworzPrzecene2 instead builds one ZPZ document in
 * Parms.Magazyn. It adds a position for each product with an earlier receipt resource in an open
 * period, takes those resources, and revalues the position with GetWartosc. GetWartosc adds labour
 * and departmental overheads, with rates from CfgDachyConfigExtender, to a position's value.
 */
using System;
using Soneta.Business;
using Soneta.Zadania;
using Soneta.Types;
using Soneta.Core;
using Soneta.Handel;
using Soneta.CRM;
using Soneta.Towary;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Magazyny;
using EnovaDocumentLib;
using System.Diagnostics;
using Soneta.Handel.Dostawy;
using Soneta.Magazyny.Dostawy;
using System.Collections.Generic;

namespace DachyExt
{
    public class KorektaStanProduktow
    {

        [Context]
        public Soneta.Towary.Towar[] Towary { get; set; }

        [Context]
        public ObrotyParams Parms { get; set; }

        [Action("Narzędzia/Koryguj stany PWP", ActionTarget.ToolbarWithText, Mode = ActionMode.Progress)]
        public void TworzPrzecene()
        {
            DokumentHandlowy nDok = new DokumentHandlowy();
            HandelModule hand = HandelModule.GetInstance(Parms.Session);
            TowaryModule tm = TowaryModule.GetInstance(Parms.Session);
            StanMagazynuWorker stanMag = new StanMagazynuWorker();
            stanMag.Data = Parms.DataStanu;
            List<DokumentHandlowy> doks = new List<DokumentHandlowy>();

            // Every good of the module is scanned. Only products with positive stock on DataStanu
            // are examined further.
            foreach (Towar tow in tm.Towary)
            {
                if (tow.Typ != TypTowaru.Produkt)
                    continue;
                    
                stanMag.Towar = tow;
                if (stanMag.Stan.Value > 0)
                {
                    foreach (Soneta.Magazyny.Obrot obr in tow.Obroty)
                    {
                        // A turnover counts when its original receipt is dated before DataStanu
                        // and its issue after it. Both comparisons are strict, so movements dated
                        // exactly on DataStanu are excluded.
                        if (obr.PrzychodPierwotny.Data < Parms.DataStanu && obr.Rozchod.Data > Parms.DataStanu)
                        {

                            if (obr.PrzychodPierwotny.Dokument.Definicja.Symbol == "PWP")
                            {
                                // Contains keeps each PWP in the list only once, even when many
                                // turnovers lead back to it.
                                if (!doks.Contains(obr.PrzychodPierwotny.Dokument))
                                {
                                    doks.Add(obr.PrzychodPierwotny.Dokument);
                                }
                            }
                        }
                    }
                }
                
            }
            List<string> bledy = new List<string>();
            foreach (DokumentHandlowy dok in doks)
            {
                try
                {
                    // A separate session per document means that one document's failure leaves the
                    // corrections already saved for other documents intact.
                    using (Session sesja = this.Parms.Context.Login.CreateSession(false, false))
                    {
                        // The document is re-read by ID so that it belongs to the new session
                        // rather than to Parms.Session.
                        DokumentHandlowy pwp = HandelModule.GetInstance(sesja).DokHandlowe[dok.ID];
                        KorektaRozliczeniaPWP korekta = new KorektaRozliczeniaPWP();
                        korekta.ROZ = pwp;
                        // The correction is dated at the stock date, not at the PWP's own date.
                        korekta.DataKokrekty = Parms.DataStanu;

                        korekta.KorygujPWPKoszt();
                        sesja.Save();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Korekta PWP " + dok + " , " + ex, "Korekta PWP");
                    bledy.Add(dok + ": " + ex.Message);
                }


            }
            // Errors are raised only after every document has been tried, as one message naming
            // each failed document.
            if (bledy.Count > 0)
                throw new Exception("Nie skorygowano dokumentów: " + string.Join("; ", bledy));

        }

        [Action("Narzędzia/Koryguj stany PWP 2", ActionTarget.ToolbarWithText, Mode = ActionMode.Progress)]
        public DokumentHandlowy TworzPrzecene2()
        {
            DokumentHandlowy nDok = new DokumentHandlowy();
            HandelModule hand = HandelModule.GetInstance(Parms.Session);
            TowaryModule tm = TowaryModule.GetInstance(Parms.Session);
            StanMagazynuWorker stanMag = new StanMagazynuWorker();
            stanMag.Data = Parms.DataStanu;
            // The ZPZ header is committed first, so positions can be added to it one product at a
            // time.
            using (var t = Parms.Session.Logout(true))
            {
                nDok.Definicja = hand.DefDokHandlowych.WgSymbolu["ZPZ"];
                nDok.Magazyn = Parms.Magazyn;

                hand.DokHandlowe.AddRow(nDok);
                t.CommitUI();
            }
            foreach (Towar tow in tm.Towary)
            {
                if (tow.Typ != TypTowaru.Produkt)
                    continue;

                stanMag.Towar = tow;

                bool jestZasob = false;

                foreach (Zasob zas in tow.Zasoby)
                {
                    // A product qualifies only through an incoming resource in Parms.Magazyn that
                    // was received before DataStanu and whose period is not closed.
                    if (zas.Magazyn == Parms.Magazyn && zas.Kierunek == KierunekPartii.Przychód && zas.PartiaPierwotna.DataZasobu < Parms.DataStanu && !zas.Okres.Zamkniety)
                    {
                        jestZasob = true;
                        break;
                    }
                }

                if (!jestZasob)
                    continue;

                // Each position is committed before its resources are chosen.
                PozycjaDokHandlowego poz = new PozycjaDokHandlowego(nDok);
                using (var t = Parms.Session.Logout(true))
                {
                    hand.PozycjeDokHan.AddRow(poz);
                    poz.Towar = tow;
                    t.CommitUI();
                }
                Soneta.Handel.Dostawy.DostawaWorker dos = new Soneta.Handel.Dostawy.DostawaWorker(Parms.Context, new PozycjaDokHandlowego[1] { poz });
                dos.Pozycja = poz;

                foreach (Zasob zas in dos.Zasoby)
                {

                    // Resources from the worker are filtered again by date. Only those with a
                    // positive available quantity are taken, each in full.
                    if (zas.PartiaPierwotna.DataZasobu < Parms.DataStanu)
                    {
                        using (var t = zas.Session.Logout(true))
                        {
                            Soneta.Magazyny.Dostawy.DostawaWorker dostawa = (Soneta.Magazyny.Dostawy.DostawaWorker)Parms.Context.CreateObject(null, typeof(Soneta.Magazyny.Dostawy.DostawaWorker), zas);

                            if (dostawa.IloscDostepna.IsPlus)
                            {
                                dostawa.Pobrano = true;
                                dostawa.Ilość = dostawa.IloscDostepna;
                                dostawa.Info.ZasobInfo.FocusedZasob = zas;
                                t.Commit();
                            }
                        }
                    }
                }
                QueryContextInformation qinfo = (QueryContextInformation)dos.WybierzDostawe();
                qinfo.GetHandler().DynamicInvoke();
                using (var t = Parms.Session.Logout(true))
                {
                    // A position that received no quantity keeps its value. Every other position
                    // is revalued from the value the selection gave it.
                    if (poz.Ilosc.Value != 0)
                    {
                        poz.WartoscCy = GetWartosc(poz);
                    }
                    t.CommitUI();
                }
            }

            // InvokeChanged is called once, after all products have been processed.
            Parms.Session.InvokeChanged();
            return nDok;

        }
        /// <summary>
        /// Example: a base value of 100 with WspRobocizna 0.2 and WspKosztyWydzialowe 0.1 gives
        /// labour 20 and departmental costs of (100 + 20) × 0.1 = 12, for a total of 132. The
        /// departmental rate applies to the base plus labour.
        /// </summary>
        public static Soneta.Types.Currency GetWartosc(PozycjaDokHandlowego Pozycja)
        {
            CfgDachyConfigExtender cf = new CfgDachyConfigExtender();
            cf.Session = Pozycja.Session;
            Currency wartoscBazowa = Pozycja.WartoscCy;
            Currency wartKoszRobocizna = wartoscBazowa * cf.WspRobocizna;

            Currency wartKoszWydzialowe = (wartoscBazowa + wartKoszRobocizna) * cf.WspKosztyWydzialowe;

            return wartoscBazowa + wartKoszRobocizna + wartKoszWydzialowe;
        }
    }
}
