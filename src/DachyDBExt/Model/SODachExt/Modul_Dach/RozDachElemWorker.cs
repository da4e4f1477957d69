/*
 * Exposes derived values for a RozDachElem: a KartaKregu wrapper, a list of KartaKregu candidates,
 * and a sale price, sale value and margin. The sale figures are traced through the element's
 * settlement position to its order position.
 */
using DachyDBExt;
using EnovaDocumentLib;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;
using System.Collections.Generic;

namespace DachyExt
{
    public class RozDachElemWorker
    {
       [Context]
       public RozDachElem Elem { get; set; }

        /// <summary>
        /// Returns null when the element has no Dostawa.
        /// </summary>
        public KartaKregu Krag
        {
            get
            {
                if (Elem.Dostawa != null)
                    return new KartaKregu(Elem.Dostawa);
                return null;
            }
        }

       public object GetListKrag()
        {
            List<KartaKregu> lista = new List<KartaKregu>();
            
            // Candidates are incoming positions for goods of type Towar whose code starts with KR.
            RowCondition con = new FieldCondition.Equal("KierunekMagazynu", KierunekPartii.Przychód) & new FieldCondition.Equal("Towar.Typ", TypTowaru.Towar) & new FieldCondition.Like("Towar.Kod", "KR%");
            foreach (PozycjaDokHandlowego poz in HandelModule.GetInstance(Elem.Session).PozycjeDokHan.WgDokument[con])
            {
                lista.Add(new KartaKregu(poz));
            }
            return lista;

        }
        public PozycjaRozliczeniaWorker PozycjaRozWorker
        {
            get
            {
                // A new worker is built on every access.
                PozycjaRozliczeniaWorker pozrozWorker = new PozycjaRozliczeniaWorker();
                pozrozWorker.Pozycja = Elem.Pozycja;
                return pozrozWorker;
            }
        }
        public Currency CenaSprzedazy
        {
            get
            {
                // Without a linked order position the price is zero. The sale value is then zero
                // and the margin equals minus the element's value.
                if (PozycjaRozWorker.PozycjaZam != null)
                {
                    PozycjaZamInfoWorker pozZam = new PozycjaZamInfoWorker();
                    pozZam.Pozycja = PozycjaRozWorker.PozycjaZam;
                    return pozZam.CenaSprInfo;
                }
                return Currency.Zero;
            }
        }
        public Currency WartoscSprzedazy
        {
            get
            {
                // Example: IloscWyrobu 10 at a price of 25 gives 250. With Wartosc 180, Marza is
                // 70.
                return Elem.IloscWyrobu.Value * CenaSprzedazy;

            }
        }
        public Currency Marza
        {
            get
            {
                return WartoscSprzedazy - Elem.Wartosc;

            }
        }
    }
}
