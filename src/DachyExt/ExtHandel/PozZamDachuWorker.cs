/*
 * Binds to one line of a trade document and lets the user edit its product and seven string
 * features: width, material, thickness, colour, mill, grade and zinc. Changing the product or any
 * feature runs ZmianaWlasciwosci. It builds a product code from the features through
 * DachyKartotekaWorker and switches the line to the matching catalogue product, or falls back to
 * the profile. The Towar setter and ZmianaWlasciwosci call each other, and the recursion stops
 * once the looked-up product equals the current one. Dimension rows linked to the line give its
 * quantities. UstawKartotekeTowar creates a missing product record and moves the line onto it.
 */
using System;
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Towary;

using DachyDBExt;
using Soneta.Types;
namespace DachyExt
{
    public class PozZamDachuWorker
    {
        /// <summary>
        /// Holds the classification (Typ, Profil, flags) of the line's current product. Every path
        /// that changes the product reassigns its Towar so that Typ and Profil describe that
        /// product.
        /// </summary>
        public DachyKartotekaWorker DachWorker = new DachyKartotekaWorker();
        Soneta.Handel.PozycjaDokHandlowego poz;
        /// <summary>
        /// Pozycja must be set before any other member is used. Assigning it also points DachWorker
        /// at the line's product, so a null line throws here.
        /// </summary>
        [Context]
        public Soneta.Handel.PozycjaDokHandlowego Pozycja
        {
            get { return poz; }
            set
            {
                poz = value;
                DachWorker.Towar = poz.Towar;

            }

        }

        public Towar Towar
        {
            get
            {
                return Pozycja.Towar;
            }
            set
            {
                // Acts only when the product really changes. This guard also ends the mutual calls
                // with ZmianaWlasciwosci, which assigns Towar itself.
                if (Pozycja.Towar != value)
                {
                    

                    Pozycja.Towar = value;

                    DachWorker.Towar = Pozycja.Towar;

                    // The production flag comes from the profile when the product has one,
                    // otherwise from the product. With a null product and no profile the flag is
                    // left as it was.
                    if (DachWorker.Profil != null)
                    {

                        Pozycja.Features["ZlecajNaProdukcje"] = (bool)DachWorker.Profil.Features["ZlecajNaProdukcje"];
                    }
                    else if (value != null)
                    {

                        Pozycja.Features["ZlecajNaProdukcje"] = value.Features["ZlecajNaProdukcje"];
                    }
                    // For profile products, parameters are taken from the last distinct other line
                    // of the document, but only when width and thickness are both empty. Switching
                    // the profile on a line that is already described therefore keeps its
                    // parameters.
                    if (DachWorker.Typ == DachyKartotekaWorker.TypKaroteki.Profil)
                    {
                        if (Szerokosc == "" && Grubosc == "")
                        {
                            PozycjaDokHandlowego[] lista = GetListPozycjaWlasciwosci();
                            if (lista.Length != 0)
                            {
                                KopiujParametryPozycja(lista[lista.Length - 1]);
                            }
                        }

                    }
                    else if (value != null)
                    {
                        // For other products the coil material and the parameters come from the
                        // product record. KopiujParametry calls ZmianaWlasciwosci itself, so on
                        // this path re-resolution runs twice.
                        Pozycja.Features["SurowiecKrag"] = (Towar)value.Features["SurowiecKrag"];
                        KopiujParametry(value);
                    }
                        // Re-resolves the product from the current features. This can assign Towar
                        // again and re-enter this setter.
                        ZmianaWlasciwosci();

                    // For dimension-ordered products each dimension row is recalculated first. The
                    // line quantity is then replaced by the sum in running metres or square
                    // metres, chosen by unit code. Any other unit leaves Ilosc untouched.
                    if (value != null && DachWorker.ZamowienieWymiary)
                    {
                        foreach (WymiarDachu wd in DachyExtModule.GetInstance(Pozycja.Module).WymiaryDachu.WgPozycja[Pozycja])
                        {
                            wd.przeliczM2(true);
                        }
                        if (Towar.Jednostka.Kod == "mb")
                            Pozycja.Ilosc = IloscMB;
                        if (Towar.Jednostka.Kod == "m2")
                            Pozycja.Ilosc = IloscM2;
                    }
                }
            }
        }
        public object GetListTowar()
        {
            return TowaryModule.GetInstance(Pozycja.Session).Towary.CreateView();
        }

        public bool IsReadOnlyTowar()
        {
            return Pozycja.IsReadOnlyTowar();
        }

        /// <summary>
        /// Two lines match only when all seven feature strings are equal. Comparison is ordinal,
        /// and two nulls count as equal.
        /// </summary>
        public static bool CzyTeSameParametry(PozycjaDokHandlowego a, PozycjaDokHandlowego b)
        {
            return (string)a.Features["Szerokość"] == (string)b.Features["Szerokość"] &&
                (string)a.Features["Material"] == (string)b.Features["Material"] &&
                (string)a.Features["Grubosc"] == (string)b.Features["Grubosc"] &&
                (string)a.Features["Kolor"] == (string)b.Features["Kolor"] &&
                (string)a.Features["Huta"] == (string)b.Features["Huta"] &&
                (string)a.Features["Gatunek"] == (string)b.Features["Gatunek"] &&
                (string)a.Features["Cynk"] == (string)b.Features["Cynk"];
             
        }
        /// <summary>
        /// Reading returns this line itself. Assigning copies the chosen line's seven features onto
        /// this line and re-resolves its product, so GetListPozycjaWlasciwosci serves as its list
        /// of choices.
        /// </summary>
        public Soneta.Handel.PozycjaDokHandlowego PozycjaWlasciwosci
        {
            get
            {
                return Pozycja;
            }
            set
            {
                KopiujParametryPozycja(value);
             
            }
        }

        /// <summary>
        /// Collects the other lines of the document whose product is not an accessory, packaging or
        /// service. It keeps only the first line of each distinct parameter set, in document order.
        /// Example: lines A (0.5 red), B (0.5 red) and C (0.7 red) give [A, C]. The current line is
        /// never included.
        /// </summary>
        public PozycjaDokHandlowego[] GetListPozycjaWlasciwosci()
        {

            List<PozycjaDokHandlowego> ret = new List<PozycjaDokHandlowego>();
            foreach(PozycjaDokHandlowego item in Pozycja.Dokument.Pozycje)
            {
                if (item == Pozycja)
                    continue;
                DachyKartotekaWorker w = new DachyKartotekaWorker();
                w.Towar = item.Towar;
                if (w.Typ != DachyKartotekaWorker.TypKaroteki.Akcesoria &&
                    w.Typ != DachyKartotekaWorker.TypKaroteki.Opakowania &&
                    w.Typ != DachyKartotekaWorker.TypKaroteki.Usługi)
                {
                    bool unikalne = true;
                    foreach (PozycjaDokHandlowego item2 in ret)
                    {
                        if(CzyTeSameParametry(item2, item))
                        {
                            unikalne = false;
                        }
                    }
                    if (unikalne)
                    {
                        ret.Add(item);
                    }
                }
            }
            return ret.ToArray();
        }

        public Towar SurowiecKrag
        {
            get
            {
                return (Towar)Pozycja.Features["SurowiecKrag"];
            }
            set
            {
                // Compared before writing, so the product's parameters are copied only when the
                // coil really changes.
                bool zmiana = (Towar)Pozycja.Features["SurowiecKrag"] != value;
                Pozycja.Features["SurowiecKrag"] = value;
                if(zmiana)
                        KopiujParametry(value);
             
            }
        }

        /// <summary>
        /// Offers products of type Usługa whose code starts with "KR.", using the LIKE wildcard %.
        /// It reads Towar.Session, so a product must be set.
        /// </summary>
        public object GetListSurowiecKrag()
        {
            Soneta.Business.RowCondition warunek = new Soneta.Business.FieldCondition.Equal("Typ",Soneta.Towary.TypTowaru.Usługa)
                                                    & new Soneta.Business.FieldCondition.Like("Kod", "KR.%");
            return Soneta.Towary.TowaryModule.GetInstance(Towar.Session).Towary.WgKodu[warunek].CreateView();
        }

        /// <summary>
        /// Looks up a price by profile and the line's MaterialAlg feature. Returns zero when there
        /// is no profile, the material is empty or no price row exists.
        /// </summary>
        public Currency Cena
        {
            get
            {
                string matAlg = (string)Pozycja.Features["MaterialAlg"];
                if (Profil != null && !string.IsNullOrEmpty(matAlg))
                {
                    DachyDBExt.DachyExtModule dm = DachyDBExt.DachyExtModule.GetInstance(Towar.Session);
                    ProfilCena pc = dm.ProfilCeny.ProfilMaterial[Profil, matAlg];
                    if (pc != null)
                        return pc.Cena;
                }
                return Currency.Zero;
            }
        }

        public Towar Profil
        {
            get
            {
                return this.DachWorker.Profil;
            }
        }
       
        /// <summary>
        /// Profile, undefined, flashing, flashing-service, windowsill and coil types get a
        /// generated code built from the profile and the line's features. The negated chain of
        /// inequalities amounts to membership in that set. All other types use the product's own
        /// code, and no product gives "".
        /// </summary>
        public string KodWyrobu
        {
            get
            {
                if (Towar == null)
                    return "";
                else if (!(DachWorker.Typ != DachyKartotekaWorker.TypKaroteki.Profil && DachWorker.Typ != DachyKartotekaWorker.TypKaroteki.Nieokreślony && DachWorker.Typ != DachyKartotekaWorker.TypKaroteki.Obróbka && DachWorker.Typ != DachyKartotekaWorker.TypKaroteki.ObróbkaUsługa && DachWorker.Typ != DachyKartotekaWorker.TypKaroteki.Parapet) || DachWorker.Typ == DachyKartotekaWorker.TypKaroteki.Krąg)
                    return DachyKartotekaWorker.KodAutomatycznyFN(DachyKartotekaWorker.TypFN(Towar, true),Profil, Szerokosc, "", Material, Grubosc, Kolor, Huta,Gatunek, Cynk, "",Towar.Session);
                else
                    return Towar.Kod;
            }
        }

        /// <summary>
        /// Builds the property code from six features; width is not part of it.
        /// </summary>
        public string KodWlasciwosc
        {
            get
            {
                return DachyKartotekaWorker.KodWlasciwosciFN(Material, Grubosc, Kolor, Huta, Gatunek, Cynk, poz.Session);
            }

        }

        /// <summary>
        /// Uses the profile's width code from DachWorker, not the line's own width feature.
        /// </summary>
        public string KodKregu
        {
            get
            {
                return DachyKartotekaWorker.KodKreguFN(DachyKartotekaWorker.TypFN(Towar, true),DachWorker.KodSzerokoscProfil, Material, Grubosc, Kolor, Huta,Gatunek, Cynk, Pozycja.Session);
            }
        }

        public View Wymiary
        {
            get
            {
                DachyDBExt.DachyExtModule dm = DachyDBExt.DachyExtModule.GetInstance(Pozycja.Session);
              
                return dm.WymiaryDachu.WgPozycja[Pozycja].CreateView() ;
            }
        }
        /// <summary>
        /// Sorts by length, longest first; lengths 2, 5 and 3 come out as 5, 3, 2.
        /// </summary>
        public List<WymiarDachu> WymiarySort
        {
            get
            {
                List<WymiarDachu> list=new List<WymiarDachu>();
                DachyDBExt.DachyExtModule dm = DachyDBExt.DachyExtModule.GetInstance(Pozycja.Session);
              
                foreach(WymiarDachu wd in dm.WymiaryDachu.WgPozycja[Pozycja])
                {
                    list.Add(wd);
                }
                list.Sort(delegate(WymiarDachu a, WymiarDachu b) {return b.Dlugosc.Value.CompareTo(a.Dlugosc.Value);});
                return list;
            }
        }
        /// <summary>
        /// Sums square metres over the line's dimension rows, giving zero when there are none. The
        /// Towar setter writes this into Ilosc for m2 products.
        /// </summary>
        public Quantity IloscM2
        {
            get
            {
                Quantity ret=Quantity.Zero;
                DachyDBExt.DachyExtModule dm = DachyDBExt.DachyExtModule.GetInstance(Pozycja.Session);
                foreach (WymiarDachu wd in dm.WymiaryDachu.WgPozycja[Pozycja])
                {

                    ret += wd.IloscM2;

                }
                return ret;
            }
        }

        /// <summary>
        /// Running-metre counterpart of IloscM2, used for products whose unit code is "mb".
        /// </summary>
        public Quantity IloscMB
        {
            get
            {
                Quantity ret = Quantity.Zero;
                DachyDBExt.DachyExtModule dm = DachyDBExt.DachyExtModule.GetInstance(Pozycja.Module);
                foreach (WymiarDachu wd in dm.WymiaryDachu.WgPozycja[Pozycja])
                {


                    ret += wd.IloscMB;

                }
                return ret;
            }
        }

        /// <summary>
        /// With no product the result is zero. With no dimension rows it is the product's Dlugosc
        /// feature read as int and divided by 1000, so 6000 gives 6 mb. Otherwise it is the
        /// shortest row length, scanned from double.MaxValue downwards.
        /// </summary>
        public Quantity WymiarMin
        {
            get
            {
                if (DachWorker.Towar == null)
                    return Quantity.Zero;
                else if (IloscWymiarow == 0)
                {
                    return new Quantity((int)DachWorker.Towar.Features["Dlugosc"] / 1000.0, "mb");
                }
                else
                {
                    Quantity ret = new Quantity(double.MaxValue);
                    DachyDBExt.DachyExtModule dm = DachyDBExt.DachyExtModule.GetInstance(Pozycja.Module);
                    foreach (WymiarDachu wd in dm.WymiaryDachu.WgPozycja[Pozycja])
                    {
                        if (wd.Dlugosc < ret)
                        {
                            ret = wd.Dlugosc;
                        }
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// Same fallbacks as WymiarMin, but it scans upward from zero for the longest row length.
        /// </summary>
        public Quantity WymiarMax
        {
            get
            {
                if (DachWorker.Towar == null)
                {
                    return Quantity.Zero;
                }
                else if (IloscWymiarow == 0)
                {
                    return new Quantity((int)DachWorker.Towar.Features["Dlugosc"]/1000.0, "mb");
                }
                else
                {
                    Quantity ret = Quantity.Zero;
                    DachyDBExt.DachyExtModule dm = DachyDBExt.DachyExtModule.GetInstance(Pozycja.Module);
                    foreach (WymiarDachu wd in dm.WymiaryDachu.WgPozycja[Pozycja])
                    {
                        if (wd.Dlugosc > ret)
                        {
                            ret = wd.Dlugosc;
                        }
                    }
                    return ret;
                }
            }
        }
        /// <summary>
        /// Count of dimension rows linked to this line; zero switches WymiarMin and WymiarMax to
        /// the product's own length.
        /// </summary>
        public int IloscWymiarow
        {
            get
            {
                return DachyExtModule.GetInstance(Pozycja.Module).WymiaryDachu.WgPozycja[Pozycja].Count;
            }
        }
        /// <summary>
        /// Total sheets over all dimension rows of the line.
        /// </summary>
        public int IloscArkuszy
        {
            get
            {
                int ret = 0;
                foreach (WymiarDachu wd in DachyExtModule.GetInstance(Pozycja.Session).WymiaryDachu.WgPozycja[Pozycja])
                {
         
                    ret += wd.Arkuszy;

                }
                return ret;
            }
        }

        /// <summary>
        /// Each feature setter writes the feature and then runs ZmianaWlasciwosci. Editing any
        /// single parameter can therefore replace the line's product.
        /// </summary>
        public string Material
        {
            get
            {
                return (string)Pozycja.Features["Material"];
            }
            set
            {
                Pozycja.Features["Material"] = value;
                ZmianaWlasciwosci();
            }
        }
        /// <summary>
        /// Each GetList method returns the dictionary values stored under "F." plus the feature
        /// name, for a picklist. All of them read Towar.Session.
        /// </summary>
        public object GetListMaterial()
        {
            return Soneta.Business.Db.BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Materiał");
        }

        public string Szerokosc
        {
            get
            {
                return (string)Pozycja.Features["Szerokość"];
            }
            set
            {
                Pozycja.Features["Szerokość"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListSzerokosc()
        {
            return Soneta.Business.Db.BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Szerokość");
        }

        public string Grubosc
        {
            get
            {
                return (string)Pozycja.Features["Grubosc"];
            }
            set
            {
                Pozycja.Features["Grubosc"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListGrubosc()
        {
            return Soneta.Business.Db.BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Grubość");
        }

        public string Kolor
        {
            get
            {
                return (string)Pozycja.Features["Kolor"];
            }
            set
            {
                Pozycja.Features["Kolor"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListKolor()
        {
            return Soneta.Business.Db.BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Kolor");
        }

        public string Huta
        {
            get
            {
                return (string)Pozycja.Features["Huta"];
            }
            set
            {
                Pozycja.Features["Huta"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListHuta()
        {
            return Soneta.Business.Db.BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Huta");
        }

        public string Gatunek
        {
            get
            {
                return (string)Pozycja.Features["Gatunek"];
            }
            set
            {
                Pozycja.Features["Gatunek"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListGatunek()
        {
            return Soneta.Business.Db.BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Gatunek");
        }

        public string Cynk
        {
            get
            {
                return (string)Pozycja.Features["Cynk"];
            }
            set
            {
                Pozycja.Features["Cynk"] = value;
                ZmianaWlasciwosci();
            }
        }
        public object GetListCynk()
        {
            return Soneta.Business.Db.BusinessModule.GetInstance(Towar.Session).Dictionary.GetValues("F.Cynk");
        }
        /// <summary>
        /// Taken from the profile when one exists, otherwise from the product's feature. It is
        /// false when the line has no product.
        /// </summary>
        public bool ZamowienieWymiary
        {
            get
            {
                
                if (DachWorker.Profil != null)
                {
                   
                    return (bool)DachWorker.Profil.Features["ZamowienieWymiary"];
                }
                else
                {
                    return Towar != null && (bool)Pozycja.Towar["ZamowienieWymiary"];
                }
                
            }
        }
        public bool ZamowienieSzerokosc
        {
            get
            {
                return DachWorker.ZamowienieSzerokosc;
            }
        }
        public Quantity Ilosc
        {
            get
            {
                return this.Pozycja.Ilosc;
            }
            set
            {
               this.Pozycja.Ilosc =value;
            }
        }

        /// <summary>
        /// Quantity is read-only for dimension-driven lines, whose quantity the Towar setter
        /// derives from dimension rows, and for lines without a product.
        /// </summary>
        public bool IsReadOnlyIlosc()
        {
            return ZamowienieWymiary || this.Pozycja.Towar==null;
        }

        /// <summary>
        /// Looks up the product whose code equals KodWyrobu and switches to it if it differs. When
        /// no product matches and the type is neither flashing service nor windowsill, it falls
        /// back as follows. If the profile differs from the product, the profile is used. If there
        /// is no profile, the product is cleared. If the line already holds the profile, a non-zero
        /// Cena is applied to the line.
        /// </summary>
        public void ZmianaWlasciwosci()
        {
            Towar towarWyrobu = Soneta.Towary.TowaryModule.GetInstance(Pozycja.Session).Towary.WgKodu[KodWyrobu];
            if (towarWyrobu != Towar)
            {
                if (towarWyrobu != null)
                {
                    Towar = towarWyrobu;
                }
                else
                {
                    if (DachWorker.Typ != DachyKartotekaWorker.TypKaroteki.ObróbkaUsługa && DachWorker.Typ != DachyKartotekaWorker.TypKaroteki.Parapet)
                    {
                        if (Profil != null && Profil != Towar)
                        {
                            Towar = Profil;
                           
                        }
                        else if (Profil == null)
                        {
                            Towar = null;
                        }
                        else
                        {
                            Currency cena = Cena;
                            if (cena.Value != 0)
                            {
                                this.Pozycja.Cena = (DoubleCy)cena;
                            }
                        }

                    }
                    // The coil is looked up only for a non-empty code. A code with no matching
                    // product stores null in SurowiecKrag.
                    if (KodKregu != "")
                    {
                        Towar tKrag = Soneta.Towary.TowaryModule.GetInstance(Pozycja.Session).Towary.WgKodu[KodKregu];
                        Pozycja.Features["SurowiecKrag"] = tKrag;
                    }
                }
            }
        }
        /// <summary>
        /// Copies the seven parameters only for flashing, flashing-service, windowsill, undefined
        /// and coil products. Other types and null copy nothing but still trigger re-resolution.
        /// </summary>
        public void KopiujParametry(Towar tow)
        {
            DachyKartotekaWorker w = new DachyKartotekaWorker();
            w.Towar = tow;
            if (tow != null && (w.Typ == DachyKartotekaWorker.TypKaroteki.Obróbka || w.Typ == DachyKartotekaWorker.TypKaroteki.ObróbkaUsługa || 
                w.Typ == DachyKartotekaWorker.TypKaroteki.Parapet || w.Typ == DachyKartotekaWorker.TypKaroteki.Nieokreślony || w.Typ==DachyKartotekaWorker.TypKaroteki.Krąg))
            {
                Pozycja.Features["Szerokość"] = (string)tow.Features["Szerokość"];
                Pozycja.Features["Material"] = (string)tow.Features["Material"];
                Pozycja.Features["Grubosc"] = (string)tow.Features["Grubosc"];
                Pozycja.Features["Kolor"] = (string)tow.Features["Kolor"];
                Pozycja.Features["Huta"] = (string)tow.Features["Huta"];
                Pozycja.Features["Gatunek"] = (string)tow.Features["Gatunek"];
                Pozycja.Features["Cynk"] = (string)tow.Features["Cynk"];

            }
            ZmianaWlasciwosci();
        }
        /// <summary>
        /// A null source line copies nothing, but the product is still re-resolved from the
        /// existing features.
        /// </summary>
        public void KopiujParametryPozycja(PozycjaDokHandlowego pozycja)
        {
            if( pozycja!= null )
            {
                Pozycja.Features["Szerokość"] = (string)pozycja.Features["Szerokość"];
                Pozycja.Features["Material"] = (string)pozycja.Features["Material"];
                Pozycja.Features["Grubosc"] = (string)pozycja.Features["Grubosc"];
                Pozycja.Features["Kolor"] = (string)pozycja.Features["Kolor"];
                Pozycja.Features["Huta"] = (string)pozycja.Features["Huta"];
                Pozycja.Features["Gatunek"] = (string)pozycja.Features["Gatunek"];
                Pozycja.Features["Cynk"] = (string)pozycja.Features["Cynk"];

            }
            ZmianaWlasciwosci();
        }

        /// <summary>
        /// Applies only to profile products. If no product matches the generated code, it is built
        /// from the profile and coil when a coil is set. Otherwise the required features are
        /// validated and a new product record is written in its own transaction. The line is then
        /// moved onto that product.
        /// </summary>
        public void UstawKartotekeTowar()
        {
            if (DachWorker.Typ == DachyKartotekaWorker.TypKaroteki.Profil)
            {
                TowaryModule tm = TowaryModule.GetInstance(poz.Session);
            
                Towar towarWyrobu = tm.Towary.WgKodu[KodWyrobu];

                if (towarWyrobu == null)
                {
                    if (SurowiecKrag != null)
                    {
                        towarWyrobu = DachyKartotekaWorker.TworzKartotekeWyrobu(Profil, SurowiecKrag);
                    }
                    else
                    {
                        CfgDachyConfigExtender cfg = new CfgDachyConfigExtender();
                        cfg.Session = Pozycja.Session.Login.ConfigSession;

                        // Thickness and colour are always required. Material, grade and zinc are
                        // required only when the configuration enables them, and mill when
                        // GetUzywajHute says so.
                        if ((Material == ""    && cfg.UzywajMaterial)
                            || Grubosc == ""
                            || Kolor == ""
                            || (Huta == ""  && cfg.GetUzywajHute(towarWyrobu))
                            || (Gatunek == ""   && cfg.UzywajGatuek)
                            || (Cynk == ""    && cfg.UzywajCynk))
                        {
                            // The message names the line's position number and current product
                            // code so the user can find the incomplete line.
                            throw new Exception("Dla pozycji " + Pozycja.Lp + " " + Pozycja.Towar.Kod + " nie ustawiono prawidłowo wszystkich właściwości");
                        }
                        // Changes made in this block persist only through the CommitUI call at its
                        // end.
                        using (ITransaction t = Pozycja.Session.Logout(true))
                        {
                            towarWyrobu = new Towar();
                            tm.Towary.AddRow(towarWyrobu);
                            towarWyrobu.Kod = KodWyrobu;
                            towarWyrobu.Features["Material"] = Material;
                            towarWyrobu.Features["Grubosc"] = Grubosc;
                            towarWyrobu.Features["Kolor"] = Kolor;
                            towarWyrobu.Features["Huta"] = Huta;
                            towarWyrobu.Features["Gatunek"] = Gatunek;
                            towarWyrobu.Features["Cynk"] = Cynk;
                            // DachWorker is pointed at the new record with the current profile so
                            // that NazwaAutomatyczna can build its name. It then describes the
                            // product the line is moved onto below.
                            DachWorker.Towar = towarWyrobu;
                            DachWorker.Profil = this.Towar;
                            DachWorker.AutoNazwa =true;
                            towarWyrobu.Nazwa = DachWorker.NazwaAutomatyczna;
                            t.CommitUI();
                        }
                    }
                }
               
                if (towarWyrobu != null)
                {
                    using (ITransaction t = Pozycja.Session.Logout(true))
                    {
                        // Quantity and value are saved before the product is swapped and written
                        // back afterwards, so the swap leaves both as they were. Pozycja.Towar is
                        // assigned directly, bypassing the Towar setter and its feature copying
                        // and dimension recalculation.
                        Quantity ilosc = Pozycja.Ilosc;
                        Currency cena = Pozycja.WartoscCy;
                        Pozycja.Towar = towarWyrobu;
                        Pozycja.Ilosc = ilosc;
                        Pozycja.WartoscCy = cena;
                        t.CommitUI();
                    }
                }

            }
        }
     
    }
}
