/*
 * Removes a ROZ document's "Rozchód" child document along with it, in two stages. Before deletion,
 * KasujDokument clears RealizacjaPozycja on the RozDachElem rows of every position and parks the
 * child in RW, keyed by the ROZ document. After deletion, DokumentSkasowany looks the child up,
 * deletes it in its own transaction and drops the entry. So a child is only found if KasujDokument
 * ran first for the same document object.
 */
using DachyDBExt;
using Soneta.Business;
using Soneta.Handel;

namespace DachyExt
{
    class KasowanieDokumentuHandlowegoService : IKasowanieDokumentuHandlowego
    {
        /// <summary>
        /// A ConditionalWeakTable entry does not keep its key alive, so a parked child disappears
        /// if the ROZ document object is collected before DokumentSkasowany runs.
        /// </summary>
        public static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DokumentHandlowy, DokumentHandlowy> RW = new System.Runtime.CompilerServices.ConditionalWeakTable<DokumentHandlowy, DokumentHandlowy>();
        public void DokumentSkasowany(KasowanieDokumentuHandlowegoArgs args)
        {
            if (args.Dokument.Definicja.Symbol == "ROZ" && RW.TryGetValue(args.Dokument, out DokumentHandlowy rw))
            {
                using(ITransaction tr = rw.Session.Logout(true))
                {
                    rw.Delete();
                    tr.CommitUI();
                }
                RW.Remove(args.Dokument);
            }
        }
        public void KasujDokument(KasowanieDokumentuHandlowegoArgs args)
        {
            if(args.Dokument.Definicja.Symbol == "ROZ")
            {
                // Documents without a "Rozchód" child are left alone and get no RW entry.
                if(args.Dokument.Podrzędne["Rozchód"].Dokument!= null)
                {
                    using (ITransaction tr = args.Dokument.Session.Logout(true))
                    {
                        DokumentHandlowy rw = args.Dokument.Podrzędne["Rozchód"].Dokument;
                        foreach (PozycjaDokHandlowego p in args.Dokument.Pozycje)
                        {
                            DachyExtModule dm = DachyExtModule.GetInstance(args.Dokument.Session);
                            foreach(RozDachElem elem in dm.RozDachElementy.WgPozycja[p])
                            {
                                if (elem.RealizacjaPozycja != null)
                                {
                                    elem.RealizacjaPozycja = null;
                                }
                            }
                        }
                        RW.AddOrUpdate(args.Dokument, rw);
                        tr.CommitUI();
                    }
                }
               
            }
        }
        public void KasujPozycje(KasowaniePozycjiDokumentuArgs args)
        {

        }
        public void PozycjaSkasowana(KasowaniePozycjiDokumentuArgs args)
        {

        }
    }
}
