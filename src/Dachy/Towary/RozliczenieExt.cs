/*
 * Adds an action that creates one individual ROZ document subordinate to the current document
 * through the relations service. The action returns that document, or a message text when the
 * document cannot be settled or nothing was created.
 */
using System;
using Soneta.Business;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Handel.DaneHandlowe;

namespace DachyExt
{
    public class FunkcjaRozlicz
    {
        [Context]
        public DokumentHandlowy Dokument { get; set; }

        [Action("Rozlicz Dokuemnt", Mode = ActionMode.SingleSession)]
        public object RozliczDokument()
        {
            if (IsVisibleRozliczDokument(Dokument))
            {
                var service = (Soneta.Handel.RelacjeDokumentow.Api.IRelacjeService)this.Dokument.Session.GetService(typeof(Soneta.Handel.RelacjeDokumentow.Api.IRelacjeService));
                var dokumenty = service.NowyPodrzednyIndywidualny(new DokumentHandlowy[] { Dokument }, "ROZ", null, null);
                if (dokumenty.Length > 0)
                    return dokumenty[0];
            }
            return "Brak możliwości rozliczenia tego dokumentu";
        }

        /// <summary>
        /// Returns true only for approved documents whose definition has a subordinate relation to
        /// ROZ and that have at least one position with remaining quantity above zero under that
        /// relation. Example: a line ordered 10 with 10 already settled leaves 0, while a line with
        /// 2 left makes the document eligible.
        /// </summary>
        public static bool IsVisibleRozliczDokument(DokumentHandlowy dok)
        {
            HandelModule ha = HandelModule.GetInstance(dok.Session);
            if (dok.Stan == StanDokumentuHandlowego.Zatwierdzony)
            {
                var defRoz = ha.DefDokHandlowych.WgSymbolu["ROZ"];
                DefRelacjiHandlowej defRel = null;
                foreach (var sub in dok.Definicja.PodrzedneDefinicje)
                {
                    if (sub.Podrzedna == defRoz)
                    {
                        defRel = sub.Definicja;
                        break;
                    }
                }
                if (defRel == null)
                    return false;

                foreach (var poz in dok.Pozycje)
                {
                    if (poz.Podrzędne[defRel.ZNadrzednego.Nazwa].PozostałoIlość.Value > 0)
                        return true;

                }

            }
            return false;
        }
    }
}
