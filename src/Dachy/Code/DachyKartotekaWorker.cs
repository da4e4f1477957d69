/*
 * Builds and maintains item cards (Towar) for a roofing-materials setup: it classifies each card
 * by the assortment path stored in its features, and generates codes, names, unit weights and the
 * link to a source coil from the card's profile and material properties. The worker is bound to
 * one Towar through the context. Its property setters write into Towar.Features and then call
 * ZmianaWlasciwosci, which regenerates the code, optionally the name, the coil link and a profile
 * search key. The static FN helpers do the same derivations for cards that are not bound to the
 * worker. Actions create product cards from a profile and a coil, recompute weights of products
 * made from a coil, and open a coil picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Towary;
using Soneta.Magazyny;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Types;
using Soneta.Handel;
using Soneta.CRM;
using Soneta.Zadania;
using Soneta.Core;
using DachyDBExt;

namespace DachyExt
{
    /// <summary>
    /// Worker over a single item card, exposing its roofing-specific features as typed properties
    /// with pick lists. Every instance member reads or writes Towar, so Towar must be set before
    /// any of them is used; the static helpers create temporary instances just by assigning Towar.
    /// </summary>
    public class DachyKartotekaWorker
    {
        /// <summary>
        /// Session context, used only by WskazKragLista to find a warehouse when no static one is
        /// set.
        /// </summary>
        [Context]
        public Soneta.Business.Context Cx { get; set; }

        /// <summary>
        /// Card category derived from the assortment path; Normalna is an alias with the same value
        /// as Blacha.
        /// </summary>
        public enum TypKaroteki : int { Blacha, Obróbka, ObróbkaUsługa, Parapet, Krąg, Taśma, Akcesoria, Profil, Opakowania, Usługi, Nieokreślony, Normalna = Blacha  }
        /// <summary>
        /// Accounting category computed by TypKsi from the item type and code prefixes.
        /// </summary>
        public enum TypKsiegowy : int { Wyrob, Towar, Surowiec, Odpad, Uslugi }
        [Context]
        public Towar Towar { get; set; }

        /// <summary>
        /// Reads the first segment of the assortment path, or the bracketed leaf for accessories;
        /// the setter wraps the value in backslashes, so "Blachy" is stored as "\Blachy\" without
        /// recomputing the code.
        /// </summary>
        public string Asortyment
        {
            get
            {
                return AsortymentFN(Towar, "");
            }
            set
            {
                Towar.Features["Asortyment"] = "\\" + value + "\\";
            }
        }

        public string AsortymentNazwa
        {
            get
            {
                return AsortymentNazwaFN(Towar, "");
            }
        }

        /// <summary>
        /// Price looked up by the pair (profile, MaterialAlg feature) in the ProfilCeny table; zero
        /// when either is missing or no row matches.
        /// </summary>
        public Currency Cena
        {
            get
            {
                string mat = Towar.Features["MaterialAlg"] as string;
                if (Profil != null && !string.IsNullOrEmpty(mat))
                {
                    var ext = DachyExtModule.GetInstance(Towar.Session);

                    var row = ext.ProfilCeny.ProfilMaterial[this.Profil, mat];
                    if (row != null)
                        return row.Cena;
                }
                return Currency.Zero;
            }
        }

        /// <summary>
        /// Strips a trailing "[code]" part from the assortment name, e.g. "Wkręty[WK]" gives
        /// "Wkręty"; a name without "[" is returned unchanged.
        /// </summary>
        public static string AsortymentNazwaFN(Towar tow, string grupa)
        {
            string nazwa = AsortymentFN(tow, grupa);
            if (nazwa != null)
            {
                int p = nazwa.IndexOf("[");
                if (p != -1)
                {
                    nazwa = nazwa.Substring(0, p);
                }
            }
            return nazwa;
        }

        /// <summary>
        /// Returns the text between the first "[" and the first "]", e.g. "Wkręty[WK]" gives "WK";
        /// without both brackets the whole assortment name is returned.
        /// </summary>
        public static string AsortymentKodFN(Towar tow, string grupa)
        {
            string nazwa = AsortymentFN(tow, grupa);
            if (nazwa != null)
            {
                int p1 = nazwa.IndexOf("[");
                int p2 = nazwa.IndexOf("]");
                if (p1 != -1 && p2 != -1)
                {
                    nazwa = nazwa.Substring(p1 + 1, p2 - p1 - 1);
                }
            }
            return nazwa;
        }

        /// <summary>
        /// Parses an assortment path such as "\Blachy\Trapezowe\": after replacing backslashes with
        /// "|" and splitting, the parts are "", "Blachy", "Trapezowe", "", so index 1, "Blachy", is
        /// the result. A null card or a path without any separator gives "".
        /// </summary>
        public static string AsortymentFN(Towar tow, string grupa)
        {
            if (tow != null)
            {
                // An empty grupa means the card's own stored path is used; callers pass a path to
                // evaluate a group that is not yet stored.
                if (String.IsNullOrEmpty(grupa))
                {
                    grupa = tow.Features["Asortyment"] as string;
                }
                string[] czesci = grupa.Replace("\\", "|").Split('|');
                if (czesci.Length > 1)
                {
                    string ret = czesci[1];
                    // Accessories are keyed by their deepest level: "\Akcesoria\Wkręty[WK]\"
                    // splits into "", "Akcesoria", "Wkręty[WK]", "", and the trailing empty part
                    // from the closing backslash is skipped, giving "Wkręty[WK]".
                    if (ret == "Akcesoria" && czesci.Length > 2)
                    {
                        if (czesci[czesci.Length - 1] == "")
                            return czesci[czesci.Length - 2];
                        else
                            return czesci[czesci.Length - 1];
                    }
                    return ret;
                }
            }
            return "";
        }

        /// <summary>
        /// Maps a card to a TypKaroteki. Service cards are split by code prefix and assortment; all
        /// other cards go by assortment alone, with unknown assortments and a null card falling
        /// back to Akcesoria. typZprofilu skips the service branch, so a profile card (a service
        /// coded PROFIL.) is classified by its assortment, for example Blacha.
        /// </summary>
        public static TypKaroteki TypFN(Towar Towar, bool typZprofilu = false)
        {
            if (Towar != null)
            {
                var Asortyment = AsortymentFN(Towar, "");
                // Checked before the assortment chain, so for services only "ObróbkiUsługa" and
                // "Parapety" are recognised; any other service becomes Usługi.
                if (Towar.Typ == TypTowaru.Usługa && !typZprofilu)
                {
                    if (Towar.Kod.ToUpper().StartsWith("PROFIL"))
                        return TypKaroteki.Profil;
                    if (Asortyment == "ObróbkiUsługa")
                        return TypKaroteki.ObróbkaUsługa;
                    else if (Asortyment == "Parapety")
                        return TypKaroteki.Parapet;
                    else
                        return TypKaroteki.Usługi;
                }
                else if (Asortyment == "Kręgi")
                    return TypKaroteki.Krąg;
                else if (Asortyment == "Taśma")
                    return TypKaroteki.Taśma;
                else if (Asortyment == "Blachy")
                    return TypKaroteki.Blacha;
                else if (Asortyment == "Obróbki")
                    return TypKaroteki.Obróbka;
                else if (Asortyment == "Parapety")
                    return TypKaroteki.Parapet;
                else if (Asortyment == "ObróbkiUsługa")
                    return TypKaroteki.ObróbkaUsługa;
                else if (Asortyment == "Opakowania")
                    return TypKaroteki.Opakowania;
                else
                    return TypKaroteki.Akcesoria;
            }
            else
                return TypKaroteki.Akcesoria;
        }

        public bool AutoNazwa { get; set; }
        /// <summary>
        /// Order matters: services win first, then the case-insensitive "ODPAD." prefix, then the
        /// product type; only plain goods reach the case-sensitive "KR." prefix or the three fixed
        /// codes from RozliczenieExtender, which make them raw material.
        /// </summary>
        public TypKsiegowy TypKsi
        {
            get
            {
                if (Towar.Typ == TypTowaru.Usługa)
                    return TypKsiegowy.Uslugi;
                else if (Towar.Kod.ToUpper().StartsWith("ODPAD."))
                    return TypKsiegowy.Odpad;
                else if (Towar.Typ == TypTowaru.Wyrób)
                    return TypKsiegowy.Wyrob;
                else if (Towar.Kod.StartsWith("KR.") || Towar.Kod == RozliczenieExtender.FO_FILC || Towar.Kod == RozliczenieExtender.FO_RAL || Towar.Kod == RozliczenieExtender.FO_MAT)
                    return TypKsiegowy.Surowiec;
                else
                    return TypKsiegowy.Towar;
            }
        }
        /// <summary>
        /// The getter reads the category back from assortment, code and item type. The setter
        /// writes exactly those values, so the getter returns the same category afterwards; it does
        /// not regenerate the code or name.
        /// </summary>
        public TypKaroteki Typ
        {
            get
            {
                return TypFN(Towar);
            }
            set
            {
                // Resets to plain goods first so branches that do not set a type (none here, but
                // the default path) start from a known state.
                Towar.Typ = TypTowaru.Towar;
                if (value == TypKaroteki.Blacha)
                {
                    Asortyment = "Blachy";
                    Towar.Jednostka = Towar.Module.Jednostki.WgKodu["m2"];
                    Towar.WyborPartiiOpcje.Opcje = WyborPartiiOpcje.Wszystkie;
                    Towar.Typ = TypTowaru.Wyrób;
                }
                else if (value == TypKaroteki.Krąg)
                {
                    Asortyment = "Kręgi";
                    Towar.Jednostka = Towar.Module.Jednostki.WgKodu["kg"];
                    Towar.WyborPartiiOpcje.Opcje = WyborPartiiOpcje.Wszystkie;
                    Towar.Typ = TypTowaru.Towar;
                }
                else if (value == TypKaroteki.Taśma)
                {
                    Asortyment = "Taśma";
                    Towar.Jednostka = Towar.Module.Jednostki.WgKodu["mb"];
                    Towar.WyborPartiiOpcje.Opcje = WyborPartiiOpcje.Wszystkie;
                    Towar.Typ = TypTowaru.Towar;
                }
                else if (value == TypKaroteki.Obróbka)
                {
                    Asortyment = "Obróbki";
                    Towar.Jednostka = Towar.Module.Jednostki.WgKodu["szt"];
                    Towar.Typ = TypTowaru.Wyrób;
                }
                else if (value == TypKaroteki.ObróbkaUsługa)
                {
                    Asortyment = "ObróbkiUsługa";
                    Towar.Jednostka = Towar.Module.Jednostki.WgKodu["mb"];
                    Towar.Typ = TypTowaru.Usługa;
                    // Setting ZlecajNaProdukcje here also happens for Parapet below; both are
                    // services that are still flagged for production orders.
                    ZlecajNaProdukcje = true;
                }
                else if (value == TypKaroteki.Parapet)
                {
                    Asortyment = "Parapety";
                    Towar.Jednostka = Towar.Module.Jednostki.WgKodu["mb"];
                    Towar.Typ = TypTowaru.Usługa;
                    ZlecajNaProdukcje = true;
                }
                else if (value == TypKaroteki.Opakowania)
                {
                    Asortyment = "Opakowania";
                    Towar.Typ = TypTowaru.Towar;
                }
                else if (value == TypKaroteki.Usługi)
                {
                    Asortyment = "Usługi";
                    // A former profile code is replaced, otherwise TypFN would keep classifying
                    // this service as Profil by its "PROFIL" prefix.
                    if (Towar.Kod.StartsWith("PROFIL."))
                        Towar.Kod = "US.";
                    Towar.Typ = TypTowaru.Usługa;
                }
                else if (value == TypKaroteki.Profil)
                {
                    // A profile is stored as a service with assortment "Blachy" and code
                    // "PROFIL."; TypFN recognises it by the code prefix before looking at the
                    // assortment.
                    Asortyment = "Blachy";
                    Towar.Typ = TypTowaru.Usługa;
                    Towar.Kod = "PROFIL.";
                }
                else
                {
                    Asortyment = "Akcesoria";
                    Towar.Typ = TypTowaru.Towar;
                }
            }
        }

        /// <summary>
        /// Source coil of a product. The setter only acts on a real change: it copies the six
        /// material features from the coil, or clears them when the coil is removed, then
        /// regenerates code and name and recomputes weight.
        /// </summary>
        public Towar SurowiecKrag
        {
            get
            {
                return Towar.Features["SurowiecKrag"] as Towar;
            }
            set
            {
                bool zmiana = (Towar.Features["SurowiecKrag"] as Towar) != value;
                Towar.Features["SurowiecKrag"] = value;
                if (zmiana)
                {
                    if (value != null)
                    {
                        Towar.Features["Material"] = (string)value.Features["Material"];
                        Towar.Features["Grubosc"] = (string)value.Features["Grubosc"];
                        Towar.Features["Kolor"] = (string)value.Features["Kolor"];
                        Towar.Features["Huta"] = (string)value.Features["Huta"];
                        Towar.Features["Gatunek"] = (string)value.Features["Gatunek"];
                        Towar.Features["Cynk"] = (string)value.Features["Cynk"];
                    }
                    else
                    {
                        Towar.Features["Material"] = "";
                        Towar.Features["Grubosc"] = "";
                        Towar.Features["Kolor"] = "";
                        Towar.Features["Huta"] = "";
                        Towar.Features["Gatunek"] = "";
                        Towar.Features["Cynk"] = "";
                    }
                    // ZmianaWlasciwosci overwrites the SurowiecKrag feature with the card whose
                    // code equals KodKregu, so after this call the stored coil is the one matching
                    // the copied properties rather than necessarily the value passed in.
                    ZmianaWlasciwosci();
                    PrzeliczWage();
                }
            }
        }

        /// <summary>
        /// Coil candidates are plain goods whose code starts with "KR.".
        /// </summary>
        public object GetListSurowiecKrag()
        {
            RowCondition rc = new FieldCondition.Equal("Typ", TypTowaru.Towar) & new FieldCondition.Like("Kod", "KR.%");
            return TowaryModule.GetInstance(Towar.Session).Towary.WgKodu[rc].CreateView();
        }

        /// <summary>
        /// For a profile card the profile is the card itself; for other cards it is the Profil
        /// feature. The setter copies the profile's assortment, unit, dimensions, flags, warehouse
        /// and NabywcaPodatnik onto the card and makes it a product.
        /// </summary>
        public Towar Profil
        {
            get
            {
                // Calling Typ here means every read of Profil reclassifies the card through TypFN.
                if ((this.Towar != null) && (Typ != TypKaroteki.Profil))
                    return Towar.Features["Profil"] as Towar;
                else
                    return this.Towar;
            }
            set
            {
                bool zmiana = (Towar.Features["Profil"] as Towar) != value;
                Towar.Features["Profil"] = value;
                if (zmiana)
                {
                    if (value != null)
                    {
                        this.Towar.Typ = TypTowaru.Wyrób;
                        Towar.Features["Asortyment"] = value.Features["Asortyment"];
                        Towar.Jednostka = value.Jednostka;
                        // The profile keeps its width under ProfilSzerokosc, while the product
                        // keeps it under Szerokość, which Szerokosc and KodSzerokosc read.
                        Towar.Features["Szerokość"] = (string)value.Features["ProfilSzerokosc"];
                        Towar.Features["SzerokoscCalkowita"] = (int)value.Features["SzerokoscCalkowita"];
                        Towar.Features["SzerokoscKrycia"] = (int)value.Features["SzerokoscKrycia"];
                        Towar.Features["Dlugosc"] = (int)value.Features["Dlugosc"];
                        Towar.Features["DlugoscModułu"] = (int)value.Features["DlugoscModułu"];
                        Towar.Features["MaksymalnaDługość"] = (int)value.Features["MaksymalnaDługość"];
                        Towar.Features["DlugoscPoczatekKoniec"] = (int)value.Features["DlugoscPoczatekKoniec"];
                        Towar.Features["Statnosc"] = (Percent)value.Features["Statnosc"];
                        Towar.Features["DeklaracjaZgodnosci"] = (string)value.Features["DeklaracjaZgodnosci"];
                        Towar.Features["Norma"] = (string)value.Features["Norma"];
                        Towar.Features["ZamowienieWymiary"] = (bool)value.Features["ZamowienieWymiary"];
                        Towar.Features["ZamowienieSzerokosc"] = (bool)value.Features["ZamowienieSzerokosc"];
                        Towar.Features["ZlecajNaProdukcje"] = (bool)value.Features["ZlecajNaProdukcje"];
                        Towar.Features["MagazynWyrobu"] = (Magazyn)value.Features["MagazynWyrobu"];
                        Towar.NabywcaPodatnik = value.NabywcaPodatnik;
                    }
                    // Runs even when the profile is cleared, so code and name drop the profile
                    // part while the copied features stay as they were.
                    ZmianaWlasciwosci();
                    PrzeliczWage();
                }
            }
        }
        public object GetListProfil()
        {
            return DachyKartotekaWorker.GetListProfilFN(Towar.Session);
        }
        public string KodProfil
        {
            get
            {
                return KodProfilFN(Profil);
            }
        }

        public string Material
        {
            get
            {
                return Towar.Features["Material"] as string;
            }
            set
            {
                Towar.Features["Material"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListMaterial()
        {
            return BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Materiał");
        }
        public string KodMaterial
        {
            get
            {
                return KodMaterialFN(Material);
            }
        }

        /// <summary>
        /// Two-letter material code for the generated codes; any other material, including null,
        /// gives "XX".
        /// </summary>
        public static string KodMaterialFN(string Material)
        {
            string kod = "XX";
            if (Material == "Powlekane")
                kod = "PO";
            else if (Material == "Ocynk")
                kod = "OC";
            else if (Material == "Alucynk")
                kod = "AC";
            else if (Material == "Aluminium")
                kod = "AL";
            return kod;
        }

        public string Szerokosc
        {
            get
            {
                return Towar.Features["Szerokość"] as string;
            }
            set
            {
                Towar.Features["Szerokość"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListSzerokosc()
        {
            return BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Szerokość");
        }
        public string KodSzerokosc
        {
            get
            {
                return KodSzerokoscFN(Szerokosc);
            }
        }

        public string KodSzerokoscProfil
        {
            get
            {
                if (Profil != null)
                    return KodSzerokoscFN((string)Profil.Features["ProfilSzerokosc"]);
                else
                    return "?";
            }
        }

        /// <summary>
        /// Numeric widths are zero-padded to four digits ("125" gives "0125", "1250" stays "1250").
        /// Text that does not parse, or parses to zero, maps "Wąski" to "W", "Szeroki" to "S" and
        /// everything else to "I".
        /// </summary>
        public static string KodSzerokoscFN(string Szerokosc)
        {
            int sz = 0;
            // Parse failures, including a null width, are swallowed so that named widths fall
            // through to the letter codes.
            try { sz = int.Parse(Szerokosc); } catch { }

            if (sz != 0)
            {
                return sz.ToString().PadLeft(4, '0');
            }
            else
            {
                string kod ="I";
                if (Szerokosc == "Wąski")
                    kod = "W";
                else if (Szerokosc == "Szeroki")
                    kod = "S";
                return kod;
            }
        }

        /// <summary>
        /// Parapets store their width in a separate feature and use a separate dictionary; every
        /// other type uses the flashing width.
        /// </summary>
        public string SzerokoscObrobki
        {
            get
            {
                if (Typ == TypKaroteki.Parapet)
                    return Towar.Features["SzerokośćParapet"] as string;
                else
                    return Towar.Features["SzerokośćObrobki"] as string;
            }
            set
            {
                if (Typ == TypKaroteki.Parapet)
                    Towar.Features["SzerokośćParapet"] = value;
                else
                    Towar.Features["SzerokośćObrobki"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListSzerokoscObrobki()
        {
            if (Typ == TypKaroteki.Parapet)
                return BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.SzerokośćParap");
            return BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.SzerokośćObrob");
        }


        public string Grubosc
        {
            get
            {
                return Towar.Features["Grubosc"] as string;
            }
            set
            {
                Towar.Features["Grubosc"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListGrubosc()
        {
            return BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Grubość");
        }

        public string Kolor
        {
            get
            {
                return Towar.Features["Kolor"] as string;
            }
            set
            {
                Towar.Features["Kolor"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListKolor()
        {
            return BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Kolor");
        }

        public string Huta
        {
            get
            {
                return Towar.Features["Huta"] as string;
            }
            set
            {
                Towar.Features["Huta"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListHuta()
        {
            return BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Huta");
        }

        public string Gatunek
        {
            get
            {
                return Towar.Features["Gatunek"] as string;
            }
            set
            {
                Towar.Features["Gatunek"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListGatunek()
        {
            return BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Gatunek");
        }

        public string Cynk
        {
            get
            {
                return Towar.Features["Cynk"] as string;
            }
            set
            {
                Towar.Features["Cynk"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListCynk()
        {
            return BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Cynk");
        }

        //Parametry konstrukcyjne
        public bool ZamowienieWymiary
        {
            get
            {
                return (bool)Towar.Features["ZamowienieWymiary"];
            }
            set
            {
                Towar.Features["ZamowienieWymiary"] = value;
            }
        }

        /// <summary>
        /// When a profile exists the flag is read from it, and the setter writes to both the
        /// profile and the card, so all products of that profile share the profile's value on read.
        /// For a profile card, Profil is the card itself, so both writes hit the same feature.
        /// </summary>
        public bool ZamowienieSzerokosc
        {
            get
            {
                if (Profil != null)
                    return (bool)Profil.Features["ZamowienieSzerokosc"];
                return (bool)Towar.Features["ZamowienieSzerokosc"];
            }
            set
            {
                if (Profil != null)
                {
                    Profil.Features["ZamowienieSzerokosc"] = value;
                }

                Towar.Features["ZamowienieSzerokosc"] = value;
            }
        }

        public bool ZlecajNaProdukcje
        {
            get
            {
                return (bool)Towar.Features["ZlecajNaProdukcje"];
            }
            set
            {
                Towar.Features["ZlecajNaProdukcje"] = value;
            }
        }

        public Magazyn MagazynWyrobu
        {
            get
            {
                return Towar.Features["MagazynWyrobu"] as Magazyn;
            }
            set
            {
                Towar.Features["MagazynWyrobu"] = value;

            }
        }

        /// <summary>
        /// Display colour chosen by card type; sheets are split by the "BL.PS" code prefix, and
        /// flashings and parapets by ZamowienieSzerokosc. Taśma, Opakowania and any other type fall
        /// to the last branch.
        /// </summary>
        public string KolorTowar
        {
            get
            {
                if (Typ == TypKaroteki.Akcesoria)
                    return "#800000"; // "MarooN";
                else if (Typ == TypKaroteki.Blacha)
                {
                    if (Towar.Kod.StartsWith("BL.PS"))
                        return "#1010B0";
                    else
                        return "#404060";
                }
                else if (Typ == TypKaroteki.Obróbka)
                {
                    if (ZamowienieSzerokosc)
                        return "#FF6020";
                    else
                        return "#804020";
                }
                else if (Typ == TypKaroteki.ObróbkaUsługa)
                {
                    if (ZamowienieSzerokosc)
                        return "#F06020";
                    else
                        return "#F04020";
                }
                else if (Typ == TypKaroteki.Parapet)
                {
                    if (ZamowienieSzerokosc)
                        return "#F06040";
                    else
                        return "#F04090";
                }
                else if (Typ == TypKaroteki.Usługi)
                {
                    return "#303040";
                }
                else if (Typ == TypKaroteki.Profil)
                {
                    return "#CC99CC";
                }
                else if (Typ == TypKaroteki.Krąg)
                {
                    return "#800080";// "Purple";
                }
                else
                {
                    return "#000000"; // "Black";
                }
            }
        }

        /// <summary>
        /// Code a product would get from a profile and a coil. A temporary worker over the coil
        /// supplies the width and material properties, and the group is left empty, so accessory
        /// types take their prefix from the coil's own assortment.
        /// </summary>
        public static string KodAutomatycznyFN(TypKaroteki Typ, Towar Profil, Towar Krag)
        {
            DachyKartotekaWorker kart = new DachyKartotekaWorker();
            kart.Towar = Krag;
            return KodAutomatycznyFN(Typ, Profil, kart.Szerokosc, kart.SzerokoscObrobki, kart.Material, kart.Grubosc, kart.Kolor, kart.Huta, kart.Gatunek, kart.Cynk, "", Krag.Session);
        }

        /// <summary>
        /// Builds the code from a type prefix plus, for Blacha, Krąg, Obróbka and Taśma, a width or
        /// profile segment and the properties segment. Example with only the material flag on:
        /// Blacha, profile "PROFIL.T18", Ocynk, "0,50", colour "Z" gives "BL.T18.OC.0,50.Z"; Krąg
        /// with width "1250" gives "KR.1250.OC.0,50.Z".
        /// </summary>
        public static string KodAutomatycznyFN(TypKaroteki Typ, Towar Kartoteka, string Szerokosc, string SzerokoscObrobki, string Materiał, string Grubosc, string Kolor, string Huta, string Gatunek, string Cynk, string Grupa, Session sess)
        {
            string kod = "";
            if (Typ == TypKaroteki.Blacha)
                kod = "BL";
            else if (Typ == TypKaroteki.Krąg)
                kod = "KR";
            else if (Typ == TypKaroteki.Taśma)
                kod = "TA";
            else if (Typ == TypKaroteki.Obróbka)
                kod = "OD";
            else if (Typ == TypKaroteki.ObróbkaUsługa)
                kod = "OU";
            else if (Typ == TypKaroteki.Opakowania)
                kod = "OP";
            else if (Typ == TypKaroteki.Usługi)
                kod = "US";
            else if (Typ == TypKaroteki.Parapet)
                kod = "PA";
            else if (Typ == TypKaroteki.Profil)
                kod = "PROFIL";
            else
                kod = AsortymentKodFN(Kartoteka, Grupa);
            // Services with a production role (ObróbkaUsługa, Parapet) get the raw material name
            // and flashing width, e.g. "OU.Ocynk.33"; other types get just a trailing dot after
            // the prefix, so the user can append their own part.
            if (!IsKod2FN(Typ))
            {
                if (Typ == TypKaroteki.Krąg || Typ == TypKaroteki.Taśma)
                    kod += "." + KodSzerokoscFN(Szerokosc);
                else
                    kod += "." + KodProfilFN(Kartoteka);
                kod += "." + KodWlasciwosciFN(Materiał, Grubosc, Kolor, Huta, Gatunek, Cynk, sess);
            }
            else if (Typ == TypKaroteki.ObróbkaUsługa || Typ == TypKaroteki.Parapet)
                kod += "." + Materiał + "." + SzerokoscObrobki;
            else
            {
                if (kod != "")
                    kod += ".";
            }
            return kod;
        }

        /// <summary>
        /// Joins the material code and properties with dots, as the configuration flags allow.
        /// Thickness and colour are always included; with the material flag off the result would
        /// begin with a dot, which is removed at the end, e.g. "0,50.Z".
        /// </summary>
        public static string KodWlasciwosciFN(string Materiał, string Grubosc, string Kolor, string Huta, string Gatunek, string Cynk,Session sess)
        {

            // The flags come from the configuration session of the current login, so changing them
            // changes every code generated afterwards.
            CfgDachyConfigExtender config = new CfgDachyConfigExtender();
            config.Session = sess.Login.ConfigSession;

            string wlasc = "";
            if (config.UzywajMaterial)
                wlasc += KodMaterialFN(Materiał);

            wlasc += "." + Grubosc + "." + Kolor;
            if (config.GetUzywajHute(null))
                wlasc += "." + Huta;
            if (config.UzywajGatuek)
                wlasc += "." + Gatunek;
            if (config.UzywajCynk)
                wlasc += "." + Cynk;

            if (wlasc.StartsWith("."))
                wlasc = wlasc.Substring(1, wlasc.Length - 1);
            return wlasc;
        }

        /// <summary>
        /// Accessories are coded from their own card and stored group, which gives the bracketed
        /// prefix; all other types are coded from their profile.
        /// </summary>
        public string KodAutomatyczny
        {
            get
            {
                if (Typ == TypKaroteki.Akcesoria)
                    return KodAutomatycznyFN(Typ, this.Towar, Szerokosc, SzerokoscObrobki, Material, Grubosc, Kolor, Huta, Gatunek, Cynk, Grupa, Towar.Session);
                else
                    return KodAutomatycznyFN(Typ, this.Profil, Szerokosc, SzerokoscObrobki, Material, Grubosc, Kolor, Huta, Gatunek, Cynk, "", Towar.Session);
            }
        }

        /// <summary>
        /// Code without its type prefix: "BL.T18.OC.0,50.Z" gives "T18.OC.0,50.Z"; a code with no
        /// dot gives "". ZmianaWlasciwosci stores this in _szukajProfil.
        /// </summary>
        public string ProfilKodAutomatyczny
        {
            get
            {
                string kod = KodAutomatyczny;
                int p1 = kod.IndexOf(".");
                if (p1 != -1)
                {
                    return kod.Substring(p1 + 1, kod.Length - 1 - p1);
                }
                return "";
            }
        }

        public bool IsKod2
        {
            get
            {
                return IsKod2FN(Typ);
            }
        }

        /// <summary>
        /// True for every type except the four coded from width or profile plus properties; those
        /// four get the full properties segment in KodAutomatycznyFN.
        /// </summary>
        public static bool IsKod2FN(TypKaroteki Typ)
        {
            return Typ != TypKaroteki.Blacha && Typ != TypKaroteki.Krąg && Typ != TypKaroteki.Obróbka && Typ != TypKaroteki.Taśma;
        }

        /// <summary>
        /// Starts from the assortment and, for profile-based types, builds "profile + coil" or
        /// "profile + material + colour + zinc". Coils, tapes and accessories are then overwritten
        /// by the second chain regardless of the first.
        /// </summary>
        public string NazwaAutomatyczna
        {
            get
            {
                string Nazwa = Asortyment;
                if (Profil != null && (Typ == TypKaroteki.Blacha || Typ == TypKaroteki.Obróbka || Typ == TypKaroteki.ObróbkaUsługa || Typ == TypKaroteki.Parapet))
                {
                    if (SurowiecKrag != null)
                    {
                        // Removes spellings of the word for coil from the coil's name, e.g.
                        // profile "T18" and coil "Krąg Ocynk 0,50" give "T18  Ocynk 0,50", then
                        // the double space is collapsed.
                        Nazwa = ((Profil.Nazwa + " " + SurowiecKrag.Nazwa.Replace("Krąg", "").Replace("KRĄG", "").Replace("krąg", "").Replace("KRAG", "").Replace("krag", "").Replace("Krag", "").Replace("Kręgi", "")).Replace("  ", " "));
                    }
                    else
                    {
                        Nazwa = Profil.Nazwa + " " + Material + " " + Kolor + " " + Cynk;
                    }
                }
                else if (Typ == TypKaroteki.ObróbkaUsługa)
                    Nazwa = "Obróbka dachowa " + Material + " " + SzerokoscObrobki + " cm";
                else if (Typ == TypKaroteki.Parapet)
                    Nazwa = "Parapet  " + Material + " " + SzerokoscObrobki + " cm";
                // For accessories the name is the group name plus the code without its group
                // prefix, e.g. code "WK.M6" in group "Wkręty[WK]" gives "Wkręty M6".
                if (Typ == TypKaroteki.Krąg)
                    Nazwa = AsortymentNazwa + " " + Material + " " + Szerokosc + " " + Kolor + " " + Cynk;
                else if (Typ == TypKaroteki.Taśma)
                    Nazwa = AsortymentNazwa + " " + Material + " " + Szerokosc + " " + Kolor + " " + Cynk;
                else if (Typ == TypKaroteki.Akcesoria)
                    Nazwa = AsortymentNazwa + " " + Towar.Kod.Replace(AsortymentKodFN(Towar, "") + ".", "");

                // Empty parts leave runs of spaces; two collapse passes reduce runs of up to four
                // spaces to one.
                Nazwa = Nazwa.Trim().Replace("  ", " ").Replace("  ", " ");

                return Nazwa;
            }
        }

        public string KodKregu
        {
            get
            {
                return KodKreguFN(Typ, KodSzerokoscProfil, Material, Grubosc, Kolor, Huta, Gatunek, Cynk, Towar.Session);
            }
        }

        /// <summary>
        /// Code of the coil a sheet or flashing should be made from, built as "KR." + profile width
        /// code + the same properties layout as KodWlasciwosciFN. When the configuration flags
        /// agree, it equals the code a matching coil card gets from KodAutomatycznyFN, which is how
        /// ZmianaWlasciwosci finds the coil. Other types get "".
        /// </summary>
        public static string KodKreguFN(TypKaroteki Typ, string KodSzerokoscProfil, string Material, string Grubosc, string Kolor, string Huta, string Gatunek, string Cynk,Session sess)
        {
            if (Typ == TypKaroteki.Blacha || Typ == TypKaroteki.Obróbka)
            {
                CfgDachyConfigExtender config = new CfgDachyConfigExtender();
                config.Session = sess.Login.ConfigSession;

                string ret = "KR." + KodSzerokoscProfil;
                if (config.UzywajMaterial)
                    ret += "." + KodMaterialFN(Material);
                ret += "." + Grubosc + "." + Kolor;
                if (config.UzywajHute)
                    ret += "." + Huta;
                if (config.UzywajGatuek)
                    ret += "." + Gatunek;
                if (config.UzywajCynk)
                    ret += "." + Cynk;
                return ret;
            }
            return "";
        }

        /// <summary>
        /// Raw assortment path. For non-accessories the setter regenerates code and name. For
        /// accessories only the prefix before the first dot is replaced with the new group's
        /// bracketed code, e.g. "WK.M6" with "\Akcesoria\Nity[NT]\" becomes "NT.M6"; a code without
        /// a dot is left alone.
        /// </summary>
        public string Grupa
        {
            get
            {
                return Towar.Features["Asortyment"] as string;
            }
            set
            {
                Towar.Features["Asortyment"] = value;
                if (Typ != TypKaroteki.Akcesoria)
                {
                    ZmianaWlasciwosci();
                }
                else
                {
                    int p1 = Towar.Kod.IndexOf(".");
                    if (p1 != -1)
                    {
                        Towar.Kod = AsortymentKodFN(Towar, value) + Towar.Kod.Substring(p1, Towar.Kod.Length - p1);
                    }
                }
            }
        }

        /// <summary>
        /// Assortment dictionary paths offered for this card, with a leading backslash added to
        /// match the stored form. Accessories exclude the main product groups; other types, except
        /// profiles, only see paths under their own assortment. Profiles exclude sheet and flashing
        /// paths but keep "\ObróbkiUsługa", which the "\Obróbki" prefix test would otherwise catch.
        /// </summary>
        public object GetListGrupa()
        {
            var lista = new List<string>();
            foreach (DictionaryItem di in BusinessModule.GetInstance(Towar.Session).Dictionary.WgDataContext[new FieldCondition.Equal("Category", "F.Asortyment")])
            {
                string dp = "\\" + di.Path;
                if ((Typ != TypKaroteki.Akcesoria || (!dp.StartsWith("\\Blachy") && !dp.StartsWith("\\Obróbki") && !dp.StartsWith("\\ObróbkiUsługa") && !dp.StartsWith("\\Kręgi") && !dp.StartsWith("\\Opakowania") && !dp.StartsWith("\\Usługi"))) && ((Typ == TypKaroteki.Akcesoria || Typ == TypKaroteki.Profil || dp.StartsWith("\\" + Asortyment)) && (Typ != TypKaroteki.Profil || ((!dp.StartsWith("\\Blachy") && !dp.StartsWith("\\Obróbki")) || dp.StartsWith("\\ObróbkiUsługa")))))
                {
                    lista.Add(dp);

                }
            }
            return lista.ToArray();
        }

        /// <summary>
        /// Weight per unit of this product from its profile and current coil.
        /// </summary>
        public Amount WagaWyrobu
        {
            get
            {
                return WagaProfilu(Profil, SurowiecKrag);
            }
        }

        /// <summary>
        /// For a coil, all product cards whose SurowiecKrag feature points to it; for any other
        /// type, null.
        /// </summary>
        public List<Towar> WyrobyPochodne
        {
            get
            {
                if (Typ == TypKaroteki.Krąg)
                {
                    TowaryModule tm = TowaryModule.GetInstance(Towar.Session);
                    RowCondition rc = new FieldCondition.Equal("Typ", TypTowaru.Wyrób);
                    rc &= new FieldCondition.Equal("Features.SurowiecKrag", Towar);
                    List<Towar> wynik = new List<Towar>();
                    foreach (var row in tm.Towary.WgKodu[rc])
                    {
                        wynik.Add(row);
                    }
                    return wynik;
                }
                return null;

            }
        }

        /// <summary>
        /// Recomputes derived data in a fixed order: code first, because the accessory name reads
        /// Towar.Kod; then the name when AutoNazwa is set; then the coil link from KodKregu; then
        /// the profile search key. The name is built before the coil is relinked, so it uses the
        /// previously stored coil.
        /// </summary>
        public void ZmianaWlasciwosci()
        {
            Towar.Kod = KodAutomatyczny;
            if (AutoNazwa)
                Towar.Nazwa = NazwaAutomatyczna;
            Towar.Features["SurowiecKrag"] = TowaryModule.GetInstance(Towar.Session).Towary.WgKodu[KodKregu];
            Towar.Features["_szukajProfil"] = ProfilKodAutomatyczny;
        }

        /// <summary>
        /// Only sheets and flashings get a computed net mass; other types keep whatever is stored.
        /// </summary>
        public void PrzeliczWage()
        {
            if (Typ == TypKaroteki.Blacha || Typ == TypKaroteki.Obróbka)
                Towar.MasaNetto = WagaWyrobu;
        }

        /// <summary>
        /// Weight in kg per unit of a profile product. For m2 profiles it is coil kg per running
        /// metre × 1000 / total width × (100% + Statnosc), e.g. 4.7, 1250 and 10% give 3.76 × 1.1 =
        /// 4.14. For other units it is kg / PrzelicznikPS, scaled by length in mm / 1000 when
        /// Dlugosc is non-zero, e.g. 4.7 / 5 × 2000 / 1000 = 1.88.
        /// </summary>
        public static Amount WagaProfilu(Towar Profil, Towar KragKartoteka)
        {
            // Fixed default used when no coil is given; a coil whose MbKg is 0 makes the result
            // zero.
            double mKg = 4.7;
            if (KragKartoteka != null)
            {
                mKg = (double)KragKartoteka.Features["MbKg"];
            }
            if (mKg != 0 && Profil != null)
            {
                double waga = 0;
                if (Profil.Jednostka.Kod == "m2")
                    waga = mKg * 1000.0 / ((int)Profil.Features["SzerokoscCalkowita"]) * (Percent.Hundred + (Percent)Profil.Features["Statnosc"]);
                else
                {
                    waga = mKg / ((int)Profil.Features["PrzelicznikPS"]);
                    if ((int)Profil.Features["Dlugosc"] != 0)
                        waga = waga * (int)Profil.Features["Dlugosc"] / 1000.0;
                }
                return new Amount(Math.Round(waga, 2), "kg");
            }
            else
                return Amount.Zero;
        }


        /// <summary>
        /// Profiles are service cards whose code starts with "PROFIL.".
        /// </summary>
        public static object GetListProfilFN(Session session)
        {
            RowCondition rc = new FieldCondition.Equal("Typ", TypTowaru.Usługa) & new FieldCondition.Like("Kod", "PROFIL.%");
            return TowaryModule.GetInstance(session).Towary.WgKodu[rc].CreateView();
        }

        /// <summary>
        /// Removes every "PROFIL." occurrence, e.g. "PROFIL.T18" gives "T18"; a null profile gives
        /// "".
        /// </summary>
        public static string KodProfilFN(Towar Profil)
        {
            if (Profil != null)
            {
                return Profil.Kod.Replace("PROFIL.", "");
            }
            else
                return "";
        }

        /// <summary>
        /// Creates the product card for a profile and coil pair, or returns null when a card with
        /// the generated code already exists. The type comes from the profile's assortment, since
        /// typZprofilu skips its service classification.
        /// </summary>
        public static Towar TworzKartotekeWyrobu(Towar Profil, Towar Krag)
        {
            TowaryModule mod = TowaryModule.GetInstance(Profil);
            TypKaroteki typ = TypFN(Profil, true);
            string strKod = KodAutomatycznyFN(typ, Profil, Krag);
            if (mod.Towary.WgKodu[strKod] != null)
                return null;

            Towar ret = null;
            // tworzę nową kartotekę towaru używając logoutu
            using (ITransaction transaction = Profil.Session.Logout(true))
            {
                // The new row is added to the table before the worker sets features on it.
                ret = new Towar();
                mod.Towary.AddRow(ret);

                DachyKartotekaWorker kart = new DachyKartotekaWorker();
                kart.Towar = ret;
                // Order matters: Typ sets assortment and unit, AutoNazwa must be on before the
                // Profil setter regenerates the name, Profil then overrides assortment, unit and
                // type, and SurowiecKrag finally copies the material properties and recomputes
                // code, name and weight.
                kart.Typ = typ;
                kart.AutoNazwa = true;
                kart.Profil = Profil;
                kart.SurowiecKrag = Krag;

                transaction.CommitUI();
            }
            return ret;
        }

        /// <summary>
        /// Recomputes the net mass of every product made from this coil in one transaction, through
        /// a temporary worker per product.
        /// </summary>
        [Action("Przelicz wagę pochodnych", Target = ActionTarget.MenuOrToolbar)]
        public void PrzeliczWagiWyrobow()
        {
            // zmienia się waga wielu kartotek towarow wzgłedem tej bieżącej
            using (ITransaction t = Towar.Session.Logout(true))
            {
                foreach (Towar row in WyrobyPochodne)
                {
                    DachyKartotekaWorker kart = new DachyKartotekaWorker() { Towar = row };
                    kart.PrzeliczWage();
                }
                t.CommitUI();
            }
        }
        /// <summary>
        /// True only for coil cards, the only type for which WyrobyPochodne returns a list.
        /// </summary>
        public static bool IsVisiblePrzeliczWagiWyrobow(Towar t)
        {
            DachyKartotekaWorker dkr = new DachyKartotekaWorker() { Towar = t };
            return dkr.Typ == TypKaroteki.Krąg;
        }

        /// <summary>
        /// Opens the coil picker with a warehouse taken from RozDachElem.MagazynParm if set,
        /// otherwise from the context when it holds a Magazyn; if neither is available, none is
        /// assigned.
        /// </summary>
        [Action("Lista Kręgów", Mode = ActionMode.SingleSession, Target = ActionTarget.MenuOrToolbar)]
        public WybierzKragRozliczenie WskazKragLista()
        {
            var ret = new WybierzKragRozliczenie();
            if (RozDachElem.MagazynParm != null)
            {
                ret.Magazyn = RozDachElem.MagazynParm;
            }
            else
            {
                if (Cx.Contains(typeof(Magazyn)))
                {
                    ret.Magazyn = (Magazyn)Cx[typeof(Magazyn)];
                }
            }
            return ret;
        }

    }
}
