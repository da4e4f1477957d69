/*
 * Fills an empty series on newly created purchase documents and "ZO" documents from warehouse
 * symbols starting with "F".
 */
using Soneta.Handel;
using Soneta.Handel.Config;
using Soneta.Towary;
using System;
using static Soneta.Handel.HandelModule;

namespace DachyExt
{
    class TworzenieDokumentuHandlowegoService : ITworzenieDokumentuHandlowego
    {
        public void DodawaniePozycji(TworzenieDokumentuHandlowegoArgs args)
        {

        }

        public void DokumentUtworzony(TworzenieDokumentuHandlowegoArgs args)
        {
            
            var ustawienia = new UstawieniaHandloweWorker(args.Dokument.Session);
            // A purchase document's own warehouse is tried first; once it sets the series, the
            // next rule sees it non-empty and is skipped.
            if(args.Dokument.Kategoria == KategoriaHandlowa.Zakup && args.Dokument.Magazyn != null && args.Dokument.Seria == "" && args.Dokument.Magazyn.Symbol.StartsWith("F"))
            {
                args.Dokument.Seria = args.Dokument.Magazyn.Symbol;
            }

            // Fallback: the standard warehouse from UstawieniaHandloweWorker if its symbol starts
            // with "F", otherwise "F01". For example, a purchase in warehouse M1 with standard
            // warehouse F02 gets F02.
            if ((args.Dokument.Kategoria == KategoriaHandlowa.Zakup || args.Dokument.Definicja.Symbol == "ZO") && args.Dokument.Seria == "")
            {
                if (ustawienia.StandardowyMagazyn.Symbol.StartsWith("F"))
                {
                    args.Dokument.Seria = ustawienia.StandardowyMagazyn.Symbol;
                }
                else
                    args.Dokument.Seria = "F01";
            }
        }

        public void PozycjaDodana(TworzenieDokumentuHandlowegoArgs args)
        {

        }

        public void TworzenieDokumentu(TworzenieDokumentuHandlowegoArgs args)
        {

        }
    }
}
