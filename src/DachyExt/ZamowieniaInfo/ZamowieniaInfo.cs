/*
 * Derives order-level summaries for a trade document from its positions: the lowest production
 * status, the sorted set of distinct statuses, a stock verdict and the first linked document of
 * each kind. Each summary creates one PozycjaZamInfoWorker and points its Pozycja at every
 * position in turn, then reads that position's value from it. The status colour comes from
 * StatusKolorFn applied to the lowest status. A separate handler runs when a trade relation is
 * created and copies roof dimension rows from a "ZF" position to its "ZO" child.
 */
using DachyDBExt;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Towary;
using Soneta.Types;
using System.Collections.Generic;
using System.Linq;
using static DachyExt.PozycjaZamInfoWorker;
using static DachyExt.ZamowieniaParms;


namespace DachyExt
{
    public class ZamDachInfoWorker
    {
        [Context]
        public DokumentHandlowy Zamowienie { get; set; }
        public StatuPozycjiZamowien StatusPodstawowy
        {
            get
            {
                // Starts at Faktura and keeps the smallest enum value found, so an order without
                // positions reports Faktura and a single lower-ranked position pulls the whole
                // order down.
                StatuPozycjiZamowien status = StatuPozycjiZamowien.Faktura;

                PozycjaZamInfoWorker pZ = new PozycjaZamInfoWorker();
                foreach (PozycjaDokHandlowego poz in Zamowienie.Pozycje)
                {
                    pZ.Pozycja = poz;
                    if (status > pZ.StatusProdukcja) status = pZ.StatusProdukcja;
                }

                return status;
            }
        }
        public DataAppearance GetAppearanceStatusPodstawowy()
        {
            DataAppearance wyglad = new DataAppearance();

            string kolor = StatusKolorFn(StatusPodstawowy);
            wyglad.SetForeColorFromName(kolor);

            return wyglad;
        }

        public string StatusInfo
        {
            get
            {
                List<StatuPozycjiZamowien> listaStatusow = new List<StatuPozycjiZamowien>();

                PozycjaZamInfoWorker pZ = new PozycjaZamInfoWorker();

                foreach (PozycjaDokHandlowego poz in Zamowienie.Pozycje)
                {
                    pZ.Pozycja = poz;
                    if (!listaStatusow.Contains(pZ.StatusProdukcja))
                    {
                        listaStatusow.Add(pZ.StatusProdukcja);
                    }


                }

                // The statuses are sorted by enum value, not by first appearance. For example,
                // positions with statuses B, A, B give "A,B" when A ranks below B, and an order
                // with no positions gives an empty string.
                listaStatusow.Sort();

                string statusy = "";
                bool pierwszy = true;
                foreach (StatuPozycjiZamowien status in listaStatusow)
                {
                    if (pierwszy) pierwszy = false;
                    else statusy += ",";
                    statusy += status.ToString();
                }

                return statusy;
            }
        }
        public StanMagazynuWybor JestNaStanie
        {
            get
            {
                int naStanie = 0;

                PozycjaZamInfoWorker pZ = new PozycjaZamInfoWorker();
                foreach (PozycjaDokHandlowego poz in Zamowienie.Pozycje)
                {
                    pZ.Pozycja = poz;
                    if (pZ.JestNaStanie == StanMagazynuWybor.NaStanie) naStanie++;
                }

                // The verdict depends on the count: 0 of 3 gives Brak, 2 of 3 gives Czesciowo and
                // 3 of 3 gives NaStanie. An order with no positions also yields Brak.
                if (naStanie == 0) return StanMagazynuWybor.Brak;
                else if (naStanie < Zamowienie.Pozycje.Count) return StanMagazynuWybor.Czesciowo;
                else if (naStanie == Zamowienie.Pozycje.Count) return StanMagazynuWybor.NaStanie;
                else return StanMagazynuWybor.Brak;
            }
        }
        public DataAppearance GetAppearanceStatusInfo()
        {

            return GetAppearanceStatusPodstawowy();


        }

        public string StatusKolor
        {
            get
            {
                return StatusKolorFn(StatusPodstawowy);
            }
        }

        public DokumentHandlowy DD { get { return DokumentPozycji(p => p.DD); } }
        public DokumentHandlowy Zlecenie { get { return DokumentPozycji(p => p.Zlecenie); } }
        public DokumentHandlowy WZ { get { return DokumentPozycji(p => p.WZ); } }

        /// <summary>
        /// Goes through the positions in order and returns the first non-null document the selector
        /// picks. Returns null when no position has one.
        /// </summary>
        private DokumentHandlowy DokumentPozycji(System.Func<PozycjaZamInfoWorker, DokumentHandlowy> dokument)
        {
            PozycjaZamInfoWorker pZ = new PozycjaZamInfoWorker();
            foreach (PozycjaDokHandlowego poz in Zamowienie.Pozycje)
            {
                pZ.Pozycja = poz;
                if (dokument(pZ) != null) return dokument(pZ);
            }
            return null;
        }
    }
    class TworzeniePozycjiRelacjiHandlowejService : ITworzeniePozycjiRelacjiHandlowej
    {
        public void TworzeniePozycjiRelacji(TworzeniePozycjiRelacjiHandlowej args)
        {

            // Acts only when the parent position's document has symbol "ZF" and the child's has
            // "ZO"; any other pair of documents is left unchanged.
            if ((args.PozycjaRelacjiHandlowej.Nadrzedna.Dokument.Definicja.Symbol == "ZF") &&
                (args.PozycjaRelacjiHandlowej.Podrzedna.Dokument.Definicja.Symbol == "ZO"))
            {
                DachyExtModule dm = DachyExtModule.GetInstance(args.PozycjaRelacjiHandlowej.Session);
                foreach (WymiarDachu wd in dm.WymiaryDachu.WgPozycja[args.PozycjaRelacjiHandlowej.Nadrzedna])
                {
                    // Creates one new dimension row per parent row, bound to the child position.
                    // The row is added to the table first, and Init then fills it from the source
                    // row.
                    WymiarDachu wd2 = new WymiarDachu(args.PozycjaRelacjiHandlowej.Podrzedna);
                    dm.WymiaryDachu.AddRow(wd2);
                    wd2.Init(wd);
                }

            }
        }
    }
}
