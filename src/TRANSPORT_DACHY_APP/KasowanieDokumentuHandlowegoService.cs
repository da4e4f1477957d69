using DachyDBExt;
using Soneta.Business;
using Soneta.Handel;

namespace DachyExt
{
    class KasowanieDokumentuHandlowegoService : IKasowanieDokumentuHandlowego
    {
        public static DokumentHandlowy RW;
        public void DokumentSkasowany(KasowanieDokumentuHandlowegoArgs args)
        {
            if (args.Dokument.Definicja.Symbol == "ROZ" && RW != null)
            {
                using(ITransaction tr = RW.Session.Logout(true))
                {
                    RW.Delete();
                    tr.CommitUI();
                }
                RW = null;
            }
        }
        public void KasujDokument(KasowanieDokumentuHandlowegoArgs args)
        {
            if(args.Dokument.Definicja.Symbol == "ROZ")
            {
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
                        RW = rw;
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
