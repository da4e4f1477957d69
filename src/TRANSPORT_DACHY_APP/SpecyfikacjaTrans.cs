/*
 * Lets the user order, list and extend the CRM documents attached to a task. Ordering lives in
 * each DokumentCRM's "SpecKolejnosc" integer feature. ListaDokumenty rebuilds a sorted snapshot
 * from the task on every read. DoGory, NaDol, Sortuj and the DodajDowod setter rewrite the feature
 * through that snapshot, each inside one transaction committed with CommitUI. WybranyDokument, set
 * from outside, is the row that DoGory, NaDol and Pokaz act on.
 */
using DachyDBExt;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Types;
using Soneta.Zadania;
using Soneta.Zadania.Rozszerzenia;
using System;
using System.Collections;
using System.Collections.Generic;

namespace DachyExt
{
    public class DokumentyCRMComparer : IComparer<DokumentCRM>
    {
        /// <summary>
        /// Orders by SpecKolejnosc, then by ID, so rows sharing a position still sort the same way
        /// every time.
        /// </summary>
        public int Compare(DokumentCRM x, DokumentCRM y)
        {
            int kolx = GetKol(x);
            int koly = GetKol(y);
            int kol = kolx.CompareTo(koly);
            if(kol == 0)
            {
                kol = x.ID.CompareTo(y.ID);
            }
            return kol;
        }

        private int GetKol(Row r)
        {
            // Unboxes the feature directly; a value that is not a boxed int throws
            // InvalidCastException.
            return (int)r.Features["SpecKolejnosc"];
        }
    }
    public class SpecyfikacjaTranspExtedner
    {
        [Context]
        public Zadanie Specyfikacja { get; set; }
        public bool IsSpecyfikacja
        {
            get
            {
                return Specyfikacja.Definicja.Symbol == TransportyViewInfo.Trans_DEF;
            }
        }
        public DokumentCRM WybranyDokument { get; set; }
        public void DoGory()
        {
            if (WybranyDokument != null)
            {
                using (ITransaction tr = Specyfikacja.Session.Logout(true))
                {
                    // Swaps the selected row with the one numbered just above it: selected 3 and
                    // neighbour 2 become 2 and 3. Every row holding either number is changed, and
                    // the selected row still drops to index - 1 when no row holds that number,
                    // e.g. from 1 to 0.
                    int index = (int)WybranyDokument.Features["SpecKolejnosc"];
                    foreach (DokumentCRM dok in ListaDokumenty)
                    {
                        int indexb = (int)dok.Features["SpecKolejnosc"];
                        if (indexb == index - 1) dok.Features["SpecKolejnosc"] = index;
                        else if (indexb == index) dok.Features["SpecKolejnosc"] = index - 1;
                    }
                    tr.CommitUI();
                }
            }

        }
        public void NaDol()
        {
            if (WybranyDokument != null)
            {
                using (ITransaction tr = Specyfikacja.Session.Logout(true))
                {
                    // Mirror of DoGory: selected 3 becomes 4 and the row at 4 becomes 3; with no
                    // row at index + 1 the selected row still moves up by one.
                    int index = (int)WybranyDokument.Features["SpecKolejnosc"];
                    foreach (DokumentCRM dok in ListaDokumenty)
                    {
                        int indexb = (int)dok.Features["SpecKolejnosc"];
                        if (indexb == index) dok.Features["SpecKolejnosc"] = index + 1;
                        else if (indexb == index + 1) dok.Features["SpecKolejnosc"] = index;
                    }
                    tr.CommitUI();
                }
            }
        }
        public void Sortuj()
        {
            using(ITransaction tr = Specyfikacja.Session.Logout(true))
            {
                // Renumbers from 1 in current sort order, closing gaps and splitting ties by ID:
                // values 2, 2, 5 become 1, 2, 3.
                int kol = 1;
                foreach(DokumentCRM dok in ListaDokumenty)
                {
                    dok.Features["SpecKolejnosc"] = kol;
                    kol++;
                }
                tr.CommitUI();
            }
        }
        /// <summary>
        /// A new list is built and sorted on each access, so callers that change features while
        /// looping over it do not disturb the loop.
        /// </summary>
        public List<DokumentCRM> ListaDokumenty
        {
            get
            {
                List<DokumentCRM> lista = new List<DokumentCRM>();
                
                foreach (DokumentCRM dok in Specyfikacja.DokumentyCRM)
                {
                    lista.Add(dok);
                }
                lista.Sort(new DokumentyCRMComparer());
                return lista;
            }
        }
        public DokumentHandlowy Pokaz()
        {
            if(WybranyDokument!=null && WybranyDokument.Dokument!= null)
            {
                if(WybranyDokument.Dokument is DokumentHandlowy)
                {
                    return WybranyDokument.Dokument as DokumentHandlowy;
                }
            }
            return null;
        }
        public DokumentHandlowy DodajDowod
        {
            get
            {
                // Always reads as null; only the setter has an effect.
                return null;
            }
            set
            {
                if (value != null)
                {
                    bool mozna = true;

                    // A document is refused when a trade document with the same ID is already
                    // attached to this task.
                    foreach (DokumentCRM dokcrm in ListaDokumenty)
                    {
                        if(dokcrm.Dokument!= null)
                        {
                            if(dokcrm.Dokument is DokumentHandlowy)
                            {
                                if((dokcrm.Dokument as DokumentHandlowy).ID == value.ID)
                                {
                                    mozna = false;
                                    break;
                                }
                            }
                        }
                    }

                    
                    if(mozna)
                    {
                        using(ITransaction tr = Specyfikacja.Session.Logout(true))
                        {
                            DokumentCRM dok = new DokumentCRM();
                            dok.Dokument = value;
                            Specyfikacja.Module.DokumentyCRM.AddRow(dok);
                            dok.Zadanie = Specyfikacja;
                            // The count is read after the row is attached to the task. When
                            // ListaDokumenty already includes the new row, it takes the last
                            // number, e.g. 4 when three rows were there.
                            dok.Features["SpecKolejnosc"] = ListaDokumenty.Count;
                            tr.CommitUI();
                        }
                    }
                   
                }
            }
        }
        public object GetListDodajDowod()
        {
            HandelModule hm = HandelModule.GetInstance(Specyfikacja.Session);
            // Lists trade documents whose definition has symbol "DD".
            return hm.DokHandlowe.WgDefinicja[hm.DefDokHandlowych.WgSymbolu["DD"]].CreateView();

        }
    }
}
