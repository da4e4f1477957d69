/*
 * Builds the rows and header values for an order printout. ZamWydrukInfoWorker walks the context
 * document's positions and, for "DD" documents, uses each position's parent instead. It emits one
 * ZamWydrukInfo per position, followed by one per roof dimension when the position carries them.
 * Header properties find the source document ZO the same way and read the delivery name, address,
 * contact and phone from it through fallback chains.
 */
using DachyDBExt;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;
using System.Collections.Generic;


namespace DachyExt
{
    /// <summary>
    /// One printout row, which is either a sales position with description, prices and warehouse,
    /// or a roof dimension line with only quantity fields set. The properties ending in S render a
    /// zero value as an empty string.
    /// </summary>
    public class ZamWydrukInfo
    {
        public string Zamowienie { get; set; }
        public int Lp { get; set; }
        public string Towar { get; set; }
        public Quantity WymIlosc { get; set; }
        public Quantity WymDlugosc { get; set; }
        public Quantity WymMB { get; set; }
        public string Kod { get; set; }
        public string WymIloscS => WymIlosc.Value == 0 ? "" : WymIlosc.ToString();
        public string WymDlugoscS => WymDlugosc.Value == 0 ? "" : WymDlugosc.ToString();
        public string WymMBS => WymMB.Value == 0 ? "" : WymMB.ToString();
        public Quantity IloscRazem { get; set; }
        public Currency Cena { get; set; }
        public Currency Wartosc { get; set; }
        public Currency WartoscB { get; set; }
        public Currency CenaB { get; set; }
        public Quantity Waga { get; set; }
        public string WagaS => Waga.Value == 0 ? "" : Waga.ToString();
        public Magazyn Filia { get; set; }
        /// <summary>
        /// Maps only the exact texts "0,40" and "0,50"; any other thickness text yields an empty
        /// suffix.
        /// </summary>
        private string GruboscString(string grubosc)
        {
            if (grubosc == "0,40")
                return "P";
            else if (grubosc == "0,50")
                return "L";
            else return "";
        }
        public ZamWydrukInfo(PozycjaDokHandlowego p)
        {
            Zamowienie = p.Dokument.Numer.NumerPelny;
            Lp = p.Lp;
            Towar = p.Towar.Nazwa;
            // The description is built piece by piece. For example, name "X", Grubosc "0,50",
            // SzerokoscWyrobu 120 and Foliowac set give "X L( szer.  120 cm ) FOLIA". Trim drops
            // the trailing space left when the thickness maps to nothing.
            Towar += " " + GruboscString((string)p.Features["Grubosc"]);
            if ((int)p.Features["SzerokoscWyrobu"] != 0) Towar += "( szer.  " + (int)p.Features["SzerokoscWyrobu"] + " cm )";
            if ((bool)p.Features["Foliowac"] == true) Towar += " FOLIA";
            if ((bool)p.Features["Antykondensat"] == true) Towar += " FILC";
            if ((string)p.Features["PozOpis"] != "") Towar += " " + (string)p.Features["PozOpis"];
            Towar = Towar.Trim();
            // Kod starts unset, and string concatenation with an unset value yields just the goods
            // code.
            Kod += p.Towar.Kod;
            IloscRazem = p.Ilosc;
            Cena = (Currency)p.CenaPoRabacie;
            Wartosc = p.NettoCy;
            WartoscB = p.BruttoCy;
            Waga = p.MasaNetto;

            // When the position has a parent through ZaplataPojedyncza, the row shows the parent
            // document's number with its own number in brackets after it. The warehouse is then
            // taken from the parent document.
            if (p.Nadrzędne[TypRelacjiHandlowej.ZaplataPojedyncza] != null)
            {
                Zamowienie = p.Nadrzędne[TypRelacjiHandlowej.ZaplataPojedyncza].Dokument.NumerPelnyZapisany + "[" + Zamowienie + "]";
                Filia = p.Nadrzędne[TypRelacjiHandlowej.ZaplataPojedyncza].Dokument.Magazyn;
            }
            else
            {
                Filia = p.Dokument.Magazyn;
            }

        }
        /// <summary>
        /// Dimension rows set only IloscRazem and the three Wym quantities. Arkuszy becomes a
        /// quantity in "szt" and MB a quantity in "mb".
        /// </summary>
        public ZamWydrukInfo(WymiarDachu wymiar)
        {

            IloscRazem = wymiar.IloscM2;
            WymIlosc = new Quantity((double)wymiar.Arkuszy, "szt");
            WymDlugosc = wymiar.Dlugosc;
            WymMB = new Quantity(wymiar.MB, "mb");
        }
    }
    public class ZamWydrukInfoWorker
    {

        [Context]
        public DokumentHandlowy Zamowienie { get; set; }
        /// <summary>
        /// The list is rebuilt on every read, so FiliaInfo's use of it walks all positions again.
        /// </summary>
        public List<ZamWydrukInfo> Pozycje
        {
            get
            {

                PozZamDachuWorker pZD = new PozZamDachuWorker();
                List<ZamWydrukInfo> lista = new List<ZamWydrukInfo>();
                foreach (PozycjaDokHandlowego poz in Zamowienie.Pozycje)
                {
                    PozycjaDokHandlowego pozZam = poz;
                    // For a "DD" document each position is replaced by its parent position through
                    // ZaplataPojedyncza, so the rows and dimensions come from the parent.
                    if (Zamowienie.Definicja.Symbol == "DD")
                    {
                        pozZam = poz.Nadrzędne[TypRelacjiHandlowej.ZaplataPojedyncza];
                    }
                    lista.Add(new ZamWydrukInfo(pozZam));
                    pZD.Pozycja = pozZam;
                    // Dimension rows follow directly after their position row, so the list
                    // interleaves positions and their dimensions in document order.
                    if (pZD.ZamowienieWymiary)
                    {
                        foreach (WymiarDachu wymiar in pZD.Wymiary)
                        {
                            lista.Add(new ZamWydrukInfo(wymiar));
                        }
                    }



                }
                return lista;
            }
        }
        public string FiliaInfo
        {
            get
            {
                string s = "";
                foreach (ZamWydrukInfo info in Pozycje)
                {
                    // Only rows whose warehouse symbol starts with "F" count, and dimension rows
                    // have no Filia. For example, F02 and F02 give "F02"; F02 then F03 gives
                    // "wiele" and stops the scan; no matching row gives "F01".
                    if ((info.Filia != null) && (info.Filia.Symbol.StartsWith("F")))
                    {
                        if (s == "") s = info.Filia.Symbol;
                        else if ((s != "") && (s != info.Filia.Symbol))
                        {
                            s = "wiele";
                            break;
                        }
                    }
                }
                if (s == "") s = "F01";
                return s;
            }
        }

        /// <summary>
        /// For "DD" documents, delivery and contact data come from the parent document through
        /// ZaplataPojedyncza; for other documents, from the document itself.
        /// </summary>
        public DokumentHandlowy ZO
        {
            get
            {

                if (Zamowienie.Definicja.Symbol == "DD")
                {

                    return Zamowienie.Nadrzędne[TypRelacjiHandlowej.ZaplataPojedyncza];
                }
                else return Zamowienie;
            }
        }

        public string NazwaDostawa
        {
            get
            {
                // Tries the LokalizacjaZam feature first, then the recipient's delivery place if
                // its name is not empty, then the recipient, then the contractor. The last step
                // can return null.
                if (ZO.Features["LokalizacjaZam"] != null)
                {
                    return ((Lokalizacja)ZO.Features["LokalizacjaZam"]).Nazwa;
                }
                else if ((ZO.OdbiorcaMiejsceDostawy != null) && (ZO.OdbiorcaMiejsceDostawy.Nazwa != ""))
                {
                    return ZO.OdbiorcaMiejsceDostawy.Nazwa;
                }
                else if (ZO.Odbiorca != null)
                {
                    return ZO.Odbiorca.Nazwa;
                }
                else
                {
                    return ZO.Kontrahent?.Nazwa;
                }

            }
        }
        public Adres AdresDostawy
        {
            get
            {
                if (ZO.Features["LokalizacjaZam"] != null)
                {
                    return ((Lokalizacja)ZO.Features["LokalizacjaZam"]).Adres;
                }
                else if (ZO.OdbiorcaMiejsceDostawy != null)
                {
                    return ZO.OdbiorcaMiejsceDostawy.Adres;
                }
                else if (ZO.Odbiorca != null)
                {
                    return ZO.Odbiorca.Adres;
                }
                else
                {
                    return ZO.Kontrahent?.Adres;
                }

            }
        }
        public string KontaktInfo
        {
            get
            {
                string s = "";
                if (ZO.OsobaKontrahenta != null)
                {
                    s = ZO.OsobaKontrahenta.Imie + " " + ZO.OsobaKontrahenta.Nazwisko;
                    // Gives the person's first and last name, then the position in brackets when
                    // set. Without a contact person, the result starts with " tel. ".
                    if (ZO.OsobaKontrahenta.Stanowisko != "") s += "[" + ZO.OsobaKontrahenta.Stanowisko + "]";




                }
                s += " tel. " + TelefonInfo;




                return s;
            }
        }
        public string TelefonInfo
        {
            get
            {
                // A contact person takes precedence, with mobile and landline joined by ", ", and
                // the result may be empty. Otherwise the delivery's Odpowiedzialny text is used
                // when set, and only after that the contractor's phones.
                if (ZO.OsobaKontrahenta != null)
                {
                    string tel = "";
                    if (ZO.OsobaKontrahenta.Kontakt.TelefonKomorkowy != "") tel += ZO.OsobaKontrahenta.Kontakt.TelefonKomorkowy;
                    if (ZO.OsobaKontrahenta.Adres.Telefon != "") tel += (tel != "" ? ", " : "") + ZO.OsobaKontrahenta.Adres.Telefon;
                    return tel;
                }
                else if (!string.IsNullOrEmpty(ZO.Dostawa.Odpowiedzialny))
                {
                    return ZO.Dostawa.Odpowiedzialny;
                }
                else
                {
                    string tel = "";

                    if ((ZO.Kontrahent != null) && (ZO.Kontrahent.Kontakt.TelefonKomorkowy != ""))
                        tel += ZO.Kontrahent.Kontakt.TelefonKomorkowy;
                    // The landline is skipped when it equals what was already collected, so a
                    // contractor whose mobile and landline match shows the number once.
                    if ((ZO.Kontrahent != null) && (ZO.Kontrahent.Adres.Telefon != "") && (ZO.Kontrahent.Adres.Telefon != tel))

                        tel += (tel != "" ? ", " : "") + ZO.Kontrahent.Adres.Telefon;
                    return tel;
                }
            }
        }
    }


}
