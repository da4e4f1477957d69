/*
 * Imports a roofing settlement into the ERP as a document with the ROZ definition.
 * SchematRozliczeniaWorker finds the import schema named Rozliczenia and runs it with dsRoofsEnova
 * installed as the handler. Its saveToERP builds the header, the lines and each line's material
 * elements in one session, with each step in its own logged-out transaction, and then saves. A
 * second session reopens the saved document and reassigns every element's quantity. Finally the
 * document ID and full number are returned to the import.
 */
using System;
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Kadry;
using Soneta.Towary;
using DokumentLibraryCore;
using EnovaDocumentLib;
using DachyDBExt;
using Soneta.Handel.DaneHandlowe;
using Soneta.Handel.Zaliczki;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Handel.RelacjeHandloweWorker;
using Soneta.Business.UI;
using Soneta.Handel.RelacjeDokumentow;

namespace DachyExt
{
    public class dsRoofsEnova : dsRoofs
    {
        /// <summary>
        /// Returns the first unblocked subordinate relation definition of the source definition
        /// that lists the target among its subordinate definitions, or null when there is none.
        /// </summary>
        private DefRelacjiHandlowej GetDefinicjaRelacji(DefDokHandlowego zrodlowa, DefDokHandlowego docelowa)
        {
            foreach (var sub in zrodlowa.Podrzedne)
            {
                if (sub.Blokada == false)
                {
                    foreach (var subDef in sub.PodrzedneDefinicje)
                    {
                        if (subDef.Podrzedna == docelowa)
                            return sub;
                    }
                }
            }
            return null;
        }

        public override DokumentLibraryCore.dsSchematyImportu.ImportResoult saveToERP(RozliczeniaRow rozliczenie, DokumentLibraryCore.dsSchematyImportu.ImportSchematRow schemat)
        {

            DokumentHandlowy doc = null;
            using (Session session = EnovaDocumentLib.EnovaErp.CreateSession(false, false))
            {

                MagazynyModule ma = MagazynyModule.GetInstance(session);
                HandelModule ha = HandelModule.GetInstance(session);
                TowaryModule tm = TowaryModule.GetInstance(session);
                DachyExtModule dm = DachyDBExt.DachyExtModule.GetInstance(session);

                using (ITransaction tran = session.Logout(true))
                {
                    // The header gets its warehouse from RepositoryId, the ROZ definition, the
                    // description and the external number, and it is committed before any line is
                    // added.
                    doc = new DokumentHandlowy();
                    doc.Magazyn = ma.Magazyny[rozliczenie.RepositoryId];
                    doc.Definicja = ha.DefDokHandlowych.WgSymbolu["ROZ"];
                    ha.DokHandlowe.AddRow(doc);
                    doc.Opis = rozliczenie.Description;
                    doc.Obcy.Numer = rozliczenie.NumberString;

                    tran.CommitUI();
                }
                // Holds one copy relation per source order ID, so lines from the same order share
                // a single relation to the new document.
                Dictionary<int, RelacjaHandlowa> relacje = new Dictionary<int, RelacjaHandlowa>();
                // getPozycje fills the inherited Pozycje table for this settlement, and the loop
                // then reads that table.
                getPozycje(schemat, rozliczenie.Id);
                foreach (PozycjeRow item in Pozycje)
                {
                    PozycjaDokHandlowego pozycja = new PozycjaDokHandlowego(doc);
                    using (ITransaction t = session.Logout(true))
                    {
                        ha.PozycjeDokHan.AddRow(pozycja);
                        pozycja.Towar = tm.Towary[item.ItemId];
                        // The quantity is expressed in the chosen item's own unit code.
                        pozycja.Ilosc = new Quantity(item.Quantity, pozycja.Towar.Jednostka.Kod);
                        PozycjaDokHandlowego oryg = null;
                        // An OrderLineId of zero means the line has no source order line and gets
                        // no relation.
                        if (item.OrderLineId != 0)
                        {
                            oryg = ha.PozycjeDokHan[item.OrderLineId];
                        }
                        pozycja.Features["Foliowac"] = item.Foil;
                        if (oryg != null)
                        {
                            // When no unblocked relation definition links the order's definition
                            // to ROZ, nothing is cached and the line stays unlinked. The lookup is
                            // then repeated for later lines of that order.
                            if (!relacje.ContainsKey(item.OrderId))
                            {
                                DefRelacjiHandlowej relDef = GetDefinicjaRelacji(oryg.Dokument.Definicja, doc.Definicja);
                                if (relDef != null)
                                {
                                    RelacjaHandlowa relacja = new RelacjaHandlowa.Kopiowania(relDef, oryg.Dokument, doc);
                                    ha.RelacjeHandlowe.AddRow(relacja);
                                    relacje.Add(item.OrderId, relacja);
                                }
                            }
                            if (relacje.ContainsKey(item.OrderId))
                            {
                                // Links the source order line to the new line within the order's
                                // relation.
                                PozycjaRelacjiHandlowej pozRel = new PozycjaRelacjiHandlowej(relacje[item.OrderId], oryg, pozycja, false);
                                ha.PozRelHandlowej.AddRow(pozRel);
                            }

                        } 
                        t.CommitUI();
                    }

                    // getSubPozycje refills SubPozycje with the material rows of this line.
                    getSubPozycje(schemat, item.Id);
                    foreach (var sub in SubPozycje)
                    {
                        RozDachElem newItem = new RozDachElem(pozycja);
                        using (ITransaction t = session.Logout(true))
                        {
                            newItem.KierunekMagazynu = KierunekPartii.Rozchód;
                            newItem.Typ = TypElementuRozliczenia.Towar;

                            dm.RozDachElementy.AddRow(newItem);
                            // MaterialId is a document position ID; that delivery position
                            // supplies both the element's item and its delivery reference.
                            PozycjaDokHandlowego dostawa = ha.PozycjeDokHan[sub.MaterialId];
                            newItem.Towar = dostawa.Towar;
                            newItem.Dostawa = dostawa;
                            newItem.Magazyn = doc.Magazyn;
                            newItem.DontCalc = true;
                            // The product quantity keeps the unit symbol the new element already
                            // has, while the material quantity uses the item's unit.
                            newItem.IloscWyrobu = new Quantity(sub.ProductQuantity, newItem.IloscWyrobu.Symbol);
                            newItem.Ilosc = new Quantity(sub.Quantity, newItem.Towar.Jednostka.Kod);
                            newItem.Features["KoniecKregu"] = sub.MaterialClosed;

                            t.CommitUI();
                        }

                    }

                    // Foil lines also get a foil element through PozycjaRozliczeniaWorker, after
                    // their material elements are added.
                    if (item.Foil)
                    {
                        PozycjaRozliczeniaWorker prw = new PozycjaRozliczeniaWorker();
                        prw.Pozycja = pozycja;
                        prw.DodajFolie(true);
                    }
                }
                session.Save();

            }
            // A fresh session reopens the saved document by ID and assigns every element's
            // quantity to itself, each in its own committed transaction, then saves again.
            if (doc != null)
            {
                using (Session session = EnovaDocumentLib.EnovaErp.CreateSession(false, false))
                {
                    MagazynyModule ma = MagazynyModule.GetInstance(session);
                    HandelModule ha = HandelModule.GetInstance(session);
                    TowaryModule tm = TowaryModule.GetInstance(session);
                    DachyExtModule dm = DachyDBExt.DachyExtModule.GetInstance(session);

                    foreach (var poz in ha.DokHandlowe[doc.ID].Pozycje)
                    {
                        foreach (var elem in dm.RozDachElementy.WgPozycja[poz])
                        {
                            using (ITransaction tran = session.Logout(true))
                            {
                                elem.Ilosc = elem.Ilosc;

                                tran.CommitUI();
                            }
                        }
                    }
                    session.Save();
                }
            }
            if (doc != null)
            {
                // On success, the new document's ID and full number are returned to the import.
                return new DokumentLibraryCore.dsSchematyImportu.ImportResoult(doc.ID, doc.Numer.NumerPelny);
            }
            else
            {
                return new DokumentLibraryCore.dsSchematyImportu.ImportResoult(-99, "błąd");
            }
        }
    }

    public class SchematRozliczeniaWorker
    {
        [Context]
        public Context Cx { get; set; }


        [Action("Uruchom Schemat Dachy", Mode = ActionMode.SingleSession, Target = ActionTarget.Menu, Icon = ActionIcon.BUSINESS_PARTNERS)]
        public void Funkcja(Context cx)
        {
            // The ERP function context is started before the schema tables are read.
            EnovaDocumentLib.EnovaApp.StartEnovaFunction(Cx);

            DokumentLibraryCore.dsSchematyImportu schematy = new DokumentLibraryCore.dsSchematyImportu();
            schematy.Init(DokumentLibraryCore.Erp.conn);

            // Only the first schema named Rozliczenia runs; the handler is set on the shared ERP
            // object just before the import.
            foreach (var item in schematy.ImportSchemat)
            {
                if (item.Isc_Name == "Rozliczenia")
                {
                    DokumentLibraryCore.Erp.ERP.dachy = new dsRoofsEnova();
                    DokumentLibraryCore.Erp.ERP.dachy.importSchemat(item, false, false, true, true);
                    break;
                }
            }
        }
    }
}
