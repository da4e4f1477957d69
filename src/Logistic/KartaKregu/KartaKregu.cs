using System;
using System.Collections.Generic;
using DachyDBExt;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;

namespace DachyExt
{
    public class KartaKregu
    {
        private Soneta.Towary.Towar profil = null;
        /// <summary>
        /// Defaults to a quantity of 1. The Profil setter later gives it the profile's unit.
        /// </summary>
        private Quantity kalkIlosc = new(1);

        public KartaKregu(PozycjaDokHandlowego poz)
        {
            Soneta.Business.Session ses = poz.Session;
            Soneta.Handel.PozycjaDokHandlowego pozycja = Soneta.Handel.HandelModule.GetInstance(ses).PozycjeDokHan[poz.ID];
            // Takes the position's first resource, if any.
            Zasob = pozycja.Zasoby.GetNext();
            if (Zasob == null)
            {
                // If the position has no resource, it falls back to the first resource whose
                // primary batch comes from this document and ident.
                foreach (Zasob zasob in Soneta.Magazyny.MagazynyModule.GetInstance(pozycja.Session).Zasoby.WgPartiaPierwotnaDokument[pozycja.Dokument, pozycja.Ident])
                {
                    Zasob = zasob;
                    break;
                }
            }
            if (Zasob != null)
            {
                // When a resource is found, the card is built on the position that created its
                // primary batch, not the position passed in.
                this.Pozycja = Zasob.PartiaPierwotna.Pozycja;
            }
            else
            {
                this.Pozycja = pozycja;
            }
        }
        public KartaKregu(Zasob zasob)
        {
            Zasob = zasob;
            Pozycja = zasob.PartiaPierwotna.Pozycja;
        }

        public int ID
        {
            get
            {
                // Prefers the resource ID, then the position ID, and returns 0 only if both are
                // null.
                if (Zasob != null)
                    return Zasob.ID;
                else if (Pozycja != null)
                    return Pozycja.ID;
                else
                    return 0;
            }
        }

        public PozycjaDokHandlowego Pozycja { get; }


        public Zasob Zasob { get; }

        public Towar Kartoteka { get => Pozycja.Towar; }

        public Quantity Stan
        {
            get
            {
                if (Zasob != null)
                    return Zasob.Ilosc;
                else
                    return Quantity.Zero;
            }
        }

        public Magazyn Magazyn
        {
            get
            {
                if (Zasob != null)
                    return Zasob.Magazyn;
                else
                    return null;
            }
        }

        public string Numer
        {
            get => (string)Pozycja.Features["NrPartii"];
        }
        public string NumerProducenta
        {
            get => (string)Pozycja.Features["NrKreguProducenta"];
        }

        public string KOD
        {
            get
            {
                // Uses the NrPartii feature when it is non-empty; otherwise it uses the product
                // code.
                if (Numer != null && Numer != "")
                {
                    return Numer;
                }
                else
                {
                    return Kartoteka.Kod;
                }
            }
        }

        /// <summary>
        /// Pads the position ID with zeros to 11 characters. For example, ID 4521 gives
        /// "00000004521".
        /// </summary>
        public string Barcode => Pozycja.ID.ToString().PadLeft(11, '0');

        public Currency Cena => (Currency)Pozycja.Cena;

        public Soneta.Types.Date DataZakupu
        {
            get
            {
                return Pozycja.Dokument.Data;
            }
        }

        public Kontrahent Sprzedajacy => Pozycja.Dokument.Kontrahent;

        public DokumentHandlowy PZ
        {
            get
            {
                return Pozycja.Dokument;
            }
        }

        public override string ToString()
        {
            return Numer + " [" + NumerProducenta + "] - " + Kartoteka.Kod;
        }

        public PozycjaDokHandlowego PozycjaMMP
        {
            get
            {
                // Returns the income position of the first movement in the primary batch whose
                // income document has the symbol MMP, or null if there is none.
                foreach (Obrot o in Pozycja.ObrotyWszystkieWgPartiiPierwotnej)
                {
                    if (o.Przychod.Dokument.Definicja.Symbol.Equals("MMP"))
                    {
                        return o.Przychod.Pozycja;
                    }
                }
                return null;
            }
        }


        public List<RozDachElem> Przeroby
        {
            get
            {
                DachyExtModule dem = DachyExtModule.GetInstance(Pozycja.Session);
                List<RozDachElem> lista = new();
                PozycjaDokHandlowego mmp = PozycjaMMP;
                // Scans every RozDachElem in the module and keeps those whose Dostawa is either
                // this purchase position or its MMP position.
                foreach (RozDachElem el in dem.RozDachElementy)
                {
                    if (el.Dostawa != null && (el.Dostawa.ID == Pozycja.ID || (mmp != null && el.Dostawa.ID == mmp.ID)))
                    {
                        lista.Add(el);
                    }
                }
                return lista;
            }
        }

        /// <summary>
        /// Sums Ilosc over Przeroby. Each read runs the full scan again.
        /// </summary>
        public Quantity PrzerobRazemKg
        {
            get
            {
                Quantity ret = Quantity.Zero;
                foreach (RozDachElem el in Przeroby)
                {
                    ret += el.Ilosc;
                }
                return ret;
            }
        }
        public Quantity PrzerobRazemMB
        {
            get
            {
                Quantity ret = Quantity.Zero;
                foreach (RozDachElem el in Przeroby)
                {
                    ret += el.IloscMB;
                }
                return ret;
            }
        }

        /// <summary>
        /// Adds up the sale value that RozDachElemWorker computes for each processing record. One
        /// worker is reused by switching its Elem.
        /// </summary>
        public Currency WartoscSprzedazy
        {
            get
            {
                Currency ret = Currency.Zero;
                RozDachElemWorker worker = new();
                foreach (RozDachElem el in this.Przeroby)
                {
                    worker.Elem = el;
                    ret += worker.WartoscSprzedazy;
                }
                return ret;
            }
        }

        public Currency MarzaSprzedazy
        {
            get
            {
                // Subtracts the purchase position's WartoscCy from the sale value.
                return WartoscSprzedazy - Pozycja.WartoscCy;
            }
        }

        public Percent MarzaSprzedazyProcent
        {
            get
            {
                // The result is the margin divided by the sale value, e.g. 200 / 1000 = 0.2. When
                // the sale value is zero it returns Percent.Zero, which avoids dividing by zero.
                if (WartoscSprzedazy.Value != 0)
                {
                    return new Percent(MarzaSprzedazy.Value / WartoscSprzedazy.Value);
                }
                else
                {
                    return Percent.Zero;
                }
            }
        }



        public double WydajnoscRzeczysista
        {
            get
            {
                // Divides kilograms by running metres and rounds to 2 places, e.g. 1000 / 300
                // gives 3.33. It returns 0 when no metres have been recorded.
                if (PrzerobRazemMB.Value != 0)
                    return Math.Round(PrzerobRazemKg.Value / PrzerobRazemMB.Value, 2);
                else
                    return 0;
            }
        }


        public double WydajnoscZakladana
        {
            get
            {
                return (double)Kartoteka.Features["MbKg"];
            }
            // Writes MbKg on the product in the card's own session. Nothing here calls Save, so
            // saving is left to that session's owner.
            set
            {
                using (ITransaction t = Pozycja.Session.Logout(true))
                {
                    Kartoteka.Features["MbKg"] = value;
                    t.CommitUI();
                }
            }
        }

        public double WydajnoscKregu
        {
            get
            {
                if (Pozycja != null)
                    return (double)Pozycja.Features["MbKg"];
                return 0;
            }
            // Unlike WydajnoscZakladana, this setter saves right away through a new session. It
            // reloads the position there by ID.
            set
            {
                if (Pozycja != null)
                using (Soneta.Business.Session ses = Pozycja.Session.Login.CreateSession())
                {
                    using (ITransaction t = ses.Logout(true))
                    {
                        HandelModule hm = HandelModule.GetInstance(ses);
                        PozycjaDokHandlowego poz = hm.PozycjeDokHan[Pozycja.ID];
                        poz.Features["MbKg"] = value;
                        t.CommitUI();
                    }
                    ses.Save();
                }
            }
        }

        public Currency CenaProfilu
        {
            get
            {
                // Multiplies the profile weight from DachyKartotekaWorker.WagaProfilu by the coil
                // price. Any exception, or a null Profil, gives zero.
                try
                {
                    if (Profil != null)
                    {
                        Amount waga = DachyKartotekaWorker.WagaProfilu(Profil, Kartoteka);

                        return waga.Value * Cena;
                    }
                }
                catch { }

                return Currency.Zero;

            }
        }

        public Towar Profil
        {
            get
            {
                return profil;
            }
            set
            {
                profil = value;
                if (value != null)
                {
                    // Keeps the numeric value of KalkIlosc but switches its unit to the profile's
                    // unit.
                    KalkIlosc = new Quantity(KalkIlosc.Value, Profil.Jednostka.Kod);
                }
            }
        }

        public object GetListProfil()
        {
            // Returns the profile list from DachyKartotekaWorker.GetListProfilFN for the product's
            // session.
            return DachyKartotekaWorker.GetListProfilFN(Kartoteka.Session);
        }

        public string CenaProfiluText
        {
            get
            {
                if (Profil != null)
                {
                    // Builds the price label from the selected profile's unit code, with a generic
                    // placeholder when no profile is selected.
                    return "Cena [" + Profil.Jednostka.Kod + "]";
                }
                else
                {
                    return "Cena [JM]";
                }
            }
        }

        public Quantity KalkIlosc { get => kalkIlosc; set => kalkIlosc = value; }

        public Currency KalkWartosc
        {
            get
            {
                try
                {

                    if (Profil != null)
                    {
                        // Multiplies the calculator quantity by the profile price, e.g. 3 × 12.50
                        // = 37.50. It gives zero when there is no profile or on any exception.
                        return KalkIlosc.Value * CenaProfilu;
                    }
                }
                catch { }

                return Currency.Zero;
            }
        }
    }

}
