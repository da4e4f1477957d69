/*
 * Builds a filtered view of order lines for a panel and supports a form that settles document
 * positions against stock resources. PanelZamowien puts a ZamowieniaParms object into the context
 * on InitContext and, on CreateView, turns its fields into row conditions over trade document
 * positions. WybierzKragRozliczenie is a committable form object. The user selects a resource row
 * by scanning or by setting WybranyKrag, and enters a used amount in kg or mb. On commit it
 * creates one RozDachElem per settled position, splitting that amount in proportion.
 * PozycjaRozliczeniaWorker derives per-position element views, sums, mass norms, display colours,
 * metre quantities and cost values from the RozDachElem rows, and the form reuses it to get the
 * missing norm mass and the remaining product quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Handel;
using Soneta.Types;
using Soneta.Zadania;
using Soneta.Handel.Config;
using Soneta.CRM;
using DachyDBExt;
using Soneta.Magazyny;
using Soneta.Towary;

namespace DachyExt
{
    public class PanelZamowien : ViewInfo
    {
        /// <summary>
        /// The constructor subscribes all three handlers. InitContext has to put the parameters
        /// into the context before CreateView can read them back.
        /// </summary>
        public PanelZamowien()
        {
            this.ResourceName = "PanelZamowien";
            InitContext += PanelZamowien_InitContext;
            CreateView += PanelZamowien_CreateView;
            Action += new EventHandler<Soneta.Business.ActionEventArgs>(PanelZamowien_Action);
        }

        void PanelZamowien_Action(object sender, Soneta.Business.ActionEventArgs e)
        {
            // The Find action is recognised, but nothing is done for it.
            if (e.Action == ActionEventArgs.Actions.Find)
            {
            }
        }


        void PanelZamowien_InitContext(object sender, ContextEventArgs args)
        {
            // TryAdd leaves an existing ZamowieniaParms in the context untouched, so the factory
            // only runs when none is present and earlier filter values are kept.
            args.Context.TryAdd(() => new ZamowieniaParms(args.Context));
        }

        void PanelZamowien_CreateView(object sender, CreateViewEventArgs args)
        {
            ZamowieniaParms parms;
            // Without parameters in the context the handler returns and args.View is left unset.
            if (!args.Context.Get(out parms))
                return;
            args.View = ViewCreate(parms);
        }


        protected Soneta.Business.View ViewCreate(ZamowieniaParms pars)
        {
            // The base condition keeps only positions whose document definition is the one found
            // under symbol "ZO"; every later filter is ANDed onto it.
            RowCondition cond = new FieldCondition.Equal("Dokument.Definicja", HandelModule.GetInstance(pars).DefDokHandlowych.WgSymbolu["ZO"]);
            if (pars.Okres != FromTo.All && pars.Okres != FromTo.Empty)
            {
            }

            // An Archiwalne status keeps rows whose Archiwalna feature is true. Aktywne keeps rows
            // where the feature is null or not true, so rows with the feature unset count as
            // active. Any other status adds no condition here.
            if (pars.Status==ZamowieniaParms.StatusZamowienia.Archiwalne)
            {
                cond &= new FieldCondition.Equal("Features.Archiwalna", true);
            }
            else if (pars.Status==ZamowieniaParms.StatusZamowienia.Aktywne)
            {
                cond &= new Soneta.Business.RowCondition.Or(new RowCondition[] { new FieldCondition.Null("Features.Archiwalna", true), new FieldCondition.NotEqual("Features.Archiwalna", true) });
            }

            // An empty Filia means no branch filter; any other value must equal the document's
            // Seria.
            if (pars.Filia != "")
            {
                cond &= new FieldCondition.Equal("Dokument.Seria", pars.Filia);
            }
            if (pars.Kontrahent != null)
            {
                cond &= new FieldCondition.Equal("Dokument.Kontrahent", pars.Kontrahent);
            }

            // The same condition selects the rows through the WgDokument subtable and is then
            // ANDed into the view's Condition, so the created view keeps filtering by it.
            View view = HandelModule.GetInstance(pars.Session).PozycjeDokHan.WgDokument[cond].CreateView();
            view.Condition &= cond;

            if (pars.DD != null)
            {
                view.Condition &= new FieldCondition.Equal("Workers.PozycjaZamInfo.DD", pars.DD);
            }

            // Wszystkie and Czesciowo add no stock condition; every other choice is compared with
            // the JestNaStanie worker property.
            if (pars.StanMagazynu != ZamowieniaParms.StanMagazynuWybor.Wszystkie && pars.StanMagazynu != ZamowieniaParms.StanMagazynuWybor.Czesciowo)
            {
                view.Condition &= new FieldCondition.Equal("Workers.PozycjaZamInfo.JestNaStanie", pars.StanMagazynu);
            }

            // KodyKreskowe is a semicolon-separated list of codes. Only codes exactly 11
            // characters long are used: characters 5 to 10 give the id and the first two letters
            // pick the field. For example, an 11-character code starting with "DD" whose last six
            // characters are "000042" gives iD 42 and a condition on Workers.PozycjaZamInfo.DD.ID
            // = 42.
            if (pars.KodyKreskowe!="")
            {
                List<RowCondition> lista = new List<RowCondition>();
                string[] kody = pars.KodyKreskowe.Split(';');
                foreach (string kod in kody)
                {
                    if (kod.Length!=11)
                        continue;
                    // A parse failure leaves iD at 0, so such a code is skipped just like one
                    // whose digits are all zero. Codes with an unknown prefix are skipped as well.
                    Int32.TryParse(kod.Substring(5,6), out Int32 iD);
                    if (iD!=0){
                        if (kod.StartsWith("ZO"))
                        {
                            lista.Add(new FieldCondition.Equal("Dokument.ID",iD));
                        }
                        else if (kod.StartsWith("DD"))
                        {
                            lista.Add(new FieldCondition.Equal("Workers.PozycjaZamInfo.DD.ID", iD));
                        }
                        else if (kod.StartsWith("ZL"))
                        {
                            lista.Add(new FieldCondition.Equal("Workers.PozycjaZamInfo.Zlecenie.ID", iD));
                        }
                        else if (kod.StartsWith("WZ"))
                        {
                            lista.Add(new FieldCondition.Equal("Workers.PozycjaZamInfo.WZ.ID", iD));
                        }
                    }
                }
                // The code conditions are ORed, so a line matching any one valid code stays in the
                // view; if no code was valid, this step adds no filter.
                if (lista.Count!=0)
                    view.Condition &= new RowCondition.Or(lista.ToArray());
            }

            if (pars.Status == ZamowieniaParms.StatusZamowienia.Aktywne)
            {
                view.Condition &= new Soneta.Business.RowCondition.Or(new RowCondition[] { new FieldCondition.Null("Features.Archiwalna", true), new FieldCondition.NotEqual("Features.Archiwalna", true) });
            }
            else if (pars.Status == ZamowieniaParms.StatusZamowienia.Archiwalne)
            {
                view.Condition &= new Soneta.Business.FieldCondition.Equal("Features.Archiwalna", true);
            }

            // Zatwierdzajacy filters on the approver feature of the line's document.
            if (pars.Zatwierdzajacy!=null)
            {
                view.Condition &= new FieldCondition.Equal("Dokument.Features.Zatwierdzajacy", pars.Zatwierdzajacy);
            }

            return view;
        }
    }

    /// <summary>
    /// The caller must set RozliczanePozycje, Magazyn and Rozliczenie before use. Enter handles
    /// scanned codes, and OnCommitting writes one settlement element for each position in
    /// RozliczanePozycje.
    /// </summary>
    public class WybierzKragRozliczenie : ICommittable, INewBarCode
    {
        public PozycjaDokHandlowego[] RozliczanePozycje;
        public Magazyn Magazyn { get; set; }
        public DokumentHandlowy Rozliczenie { get; set; }
        /// <summary>
        /// Sums IloscBrakujacaNorma over all positions with one reused worker, starting from 0 kg;
        /// a null array gives 0 kg.
        /// </summary>
        public Quantity MasaNorma
        {
            get
            {
                Quantity result = new Quantity(0, "kg");
                PozycjaRozliczeniaWorker worker = new PozycjaRozliczeniaWorker();
                if (RozliczanePozycje != null)
                {
                    foreach (PozycjaDokHandlowego poz in RozliczanePozycje)
                    {
                        worker.Pozycja = poz;
                        result += worker.IloscBrakujacaNorma;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Takes the session from Rozliczenie first and from Magazyn otherwise. It lists the
        /// resources of Magazyn whose goods code starts with "KR." or "TA.", and the list is
        /// rebuilt on every read.
        /// </summary>
        public List<Zasob> Kregi
        {
            get
            {
                List<Zasob> result = new List<Zasob>();
                Session session = null;
                if (Rozliczenie != null)
                {
                    session = Rozliczenie.Session;
                }
                else if (Magazyn != null)
                {
                    session = Magazyn.Session;
                }
                foreach (Zasob row in MagazynyModule.GetInstance(session).Zasoby.WgMagazyn[Magazyn])
                {
                    if (row.Towar.Kod.StartsWith("KR.") || row.Towar.Kod.StartsWith("TA."))
                    {
                        result.Add(row);
                    }
                }
                return result;
            }
        }

        private Zasob wybranyKrag;
        /// <summary>
        /// A null value or the already selected row is ignored. On a new selection with IloscUzyta
        /// still zero, the used amount is prefilled with the smaller of the row's stock and
        /// MasaNorma; for example stock 300 kg and MasaNorma 120 kg gives 120 kg. InvokeChanged
        /// goes through Magazyn's session, so Magazyn must be set.
        /// </summary>
        public Zasob WybranyKrag
        {
            get
            {
                return wybranyKrag;
            }
            set
            {
                if (value != null && value != wybranyKrag)
                {
                    wybranyKrag = value;
                    if (IloscUzyta.Value == 0.0)
                    {
                        IloscUzyta = Quantity.Min(wybranyKrag.Ilosc, MasaNorma);
                    }
                    Magazyn.Session.InvokeChanged();
                }
            }
        }

        private Quantity iloscUzyta;
        /// <summary>
        /// The setter throws when the value exceeds the selected row's Ilosc; while nothing is
        /// selected, any value is accepted.
        /// </summary>
        public Quantity IloscUzyta
        {
            get
            {
                return iloscUzyta;
            }
            set
            {
                if (WybranyKrag != null && WybranyKrag.Ilosc.Value<value.Value)
                {
                    throw new Exception("ilość :" + value + " przekracza stan :" + WybranyKrag.Ilosc);
                }
                iloscUzyta = value;
            }
        }

        /// <summary>
        /// Starts at 0 mb; a non-zero value switches przypiszPozycjiIlosci from mass mode to metre
        /// mode.
        /// </summary>
        private Quantity iloscUzytaMB=new Quantity(0,"mb");
        public Quantity IloscUzytaMB
        {
            get
            {
                return iloscUzytaMB;
            }
            set
            {
                iloscUzytaMB = value;
            }
        }

        
        /// <summary>
        /// Needs WybranyKrag and Rozliczenie. Inside a transaction from Logout(true), committed
        /// with CommitUI, it adds one RozDachElem for p. The element gets the remaining product
        /// quantity and the selected row's delivery position.
        /// </summary>
        public void przypiszPozycjiIlosci(PozycjaDokHandlowego p, Quantity masaNorma)
        {
            PozycjaRozliczeniaWorker worker = new PozycjaRozliczeniaWorker();
            worker.Pozycja = p;
            RozDachElem el = null;
            if (WybranyKrag == null)
                throw new Exception("Nie wskazano kręgu");
            using (ITransaction tran = Rozliczenie.Session.Logout(true))
            {
                el = new RozDachElem(p);
                DachyExtModule.GetInstance(Rozliczenie.Session).RozDachElementy.AddRow(el);
                el.IloscWyrobu = worker.PozostalaIloscWyrobu;
                el.Dostawa = WybranyKrag.Partia.Pozycja;
                // The divisor is the shared total norm mass, falling back to the position's own
                // Ilosc when that total is zero; the share numerator falls back the same way to
                // the remaining product quantity.
                double dzielenie = masaNorma.Value;

                if (dzielenie == 0)
                {
                    dzielenie = p.Ilosc.Value;
                }
                double brakujaca = worker.IloscBrakujacaNorma.Value;
                if (brakujaca == 0)
                {
                    brakujaca = worker.PozostalaIloscWyrobu.Value;
                }

                // The share is round(brakujaca / dzielenie, 2) times the used amount. For example,
                // 40 of 120 gives 0.33, and 0.33 × 120 kg used gives 39.6 kg. Because the ratio is
                // rounded, the shares of all positions need not add up exactly to the used amount:
                // three equal thirds give 0.99 of it.
                if (IloscUzytaMB.Value != 0)
                {
                    if (brakujaca != 0 && dzielenie != 0)
                    {
                        el.IloscMBEdit = new Quantity(Math.Round(brakujaca / dzielenie, 2) * IloscUzytaMB.Value, "mb");
                    }
                    else
                    {
                        el.IloscMBEdit = IloscUzytaMB;
                    }
                }
                else
                {
                    if (brakujaca != 0 && dzielenie != 0)
                    {
                        el.Ilosc = new Quantity(Math.Round(brakujaca / dzielenie, 2) * iloscUzyta.Value, "kg");
                    }
                    else
                    {
                        // When either factor is zero, this position gets the whole used amount.
                        el.Ilosc = iloscUzyta;
                    }
                    
                    
                }

                tran.CommitUI();
            }
        }
         

        /// <summary>
        /// Computes the total norm once, so every position's share is taken against the same
        /// divisor. If the norm sum is zero, it uses the sum of the positions' Ilosc values
        /// labelled as kg. RozliczanePozycje must be non-null here.
        /// </summary>
        public object OnCommitting(Soneta.Business.Context cx)
        {
            Quantity masaNorma = MasaNorma;
            if (masaNorma.Value == 0)
            {
                foreach (PozycjaDokHandlowego p in RozliczanePozycje)
                {
                    masaNorma += new Quantity(p.Ilosc.Value, "kg");
                }
            }
            foreach (PozycjaDokHandlowego p in RozliczanePozycje)
            {
                przypiszPozycjiIlosci(p, masaNorma);
            }
       
            return null;
        }

        public object OnCommitted(Soneta.Business.Context cx)
        {
            return null;
        }

        /// <summary>
        /// The code must parse as an int. Without Rozliczenie it is a trade position id, and a
        /// KartaKregu is returned for that position. With Rozliczenie, the Kregi row whose original
        /// batch position has that id is selected, and a message with code and name, then "|" and
        /// the NrPartii feature, is returned. Any exception, including a non-numeric code, and any
        /// code with no match, returns null.
        /// </summary>
        public object Enter(Context cx, string code, double quantity)
        {
            try
            {
                HandelModule handelModule = HandelModule.GetInstance(cx.Session);
                int id = Int32.Parse(code);
                if (Rozliczenie == null)
                {
                    PozycjaDokHandlowego p = handelModule.PozycjeDokHan[id];
                    if (p != null)
                    {
                        return new KartaKregu(p);
                    }
                }
                else
                {

                    foreach (Zasob z in Kregi)
                    {
                        if (z.PartiaPierwotna.Pozycja.ID == id)
                        {
                            WybranyKrag = z;
                            return "Zaznaczono: " + z.Towar.Kod + " - " + z.Towar.Nazwa + "|" + (string)z.PartiaPierwotna.Pozycja.Features["NrPartii"];
                        }
                    }

                }
            }
            catch (Exception)
            {


            }
            return null;
        }
    }
    /// <summary>
    /// Both properties carry [Context]. PierwszaPozycja returns the document's first position, or
    /// null when the document has no positions.
    /// </summary>
    class ZlecenieInfoWorker
    {
        [Context]
        public DokumentHandlowy Dokument { get; set; }
        [Context]
        public Context Context { get; set; }

        public Soneta.Handel.PozycjaDokHandlowego PierwszaPozycja
        {
            get
            {
                if (Dokument.Pozycje.Count > 0)
                {
                    return Dokument.Pozycje.First();
                }
                return null;
            }
        }


    }
    /// <summary>
    /// The Pozycja must be set before any member is read; the form sets it by hand when it creates
    /// the worker directly.
    /// </summary>
    public class PozycjaRozliczeniaWorker
    {
        [Context]
        public PozycjaDokHandlowego Pozycja { get; set; }
        [Context]
        public Context Context { get; set; }

        /// <summary>
        /// The static field is shared by all instances and holds the type from the most recent
        /// PozyjceTyp call, whichever position made it.
        /// </summary>
        public static TypElementuRozliczenia AktualnyTyp = TypElementuRozliczenia.Surowiec;
        /// <summary>
        /// Lists the RozDachElem rows of Pozycja for one element type through the WgPozycjaTyp
        /// index.
        /// </summary>
        public View PozyjceTyp(TypElementuRozliczenia Typ)
        {
            AktualnyTyp = Typ;
            DachyExtModule module = DachyExtModule.GetInstance(Pozycja.Session);
            return module.RozDachElementy.WgPozycjaTyp[Pozycja, Typ].CreateView();
        }
        public View PozycjeSurowcow
        {
            get
            {
                return PozyjceTyp(TypElementuRozliczenia.Surowiec);
            }
        }
        public View PozycjeFolii
        {
            get
            {
                return PozyjceTyp(TypElementuRozliczenia.Folia);
            }
        }
        public View PozycjeOpakowan
        {
            get
            {
                return PozyjceTyp(TypElementuRozliczenia.Opakowanie);
            }
        }
        public View PozycjeOdpadow
        {
            get
            {
                return PozyjceTyp(TypElementuRozliczenia.Odpad);
            }
        }
        public View PozycjePalet
        {
            get
            {
                return PozyjceTyp(TypElementuRozliczenia.Paleta);
            }
        }

        /// <summary>
        /// Adds IloscWyrobu of Surowiec elements only where the element's Ilosc is non-zero, so
        /// elements with no amount count as no product made.
        /// </summary>
        public Quantity SurowceIloscWyrobu
        {
            get
            {
                Quantity result = Quantity.Zero;
                foreach (RozDachElem el in PozycjeSurowcow)
                {
                    if (el.Ilosc.Value != 0)
                        result += el.IloscWyrobu;
                }
                return result;
            }
        }

        /// <summary>
        /// Bold text on a red background when the raw-material product quantity differs from the
        /// position's Ilosc, green text when they match.
        /// </summary>
        public DataAppearance GetAppearanceSurowceIloscWyrobu()
        {
            DataAppearance result = new DataAppearance();
            if (SurowceIloscWyrobu != Pozycja.Ilosc)
            {
                result.SetFontStyleFromName(DataAppearance.FontStyleNames.Bold);
                result.SetBackColorFromName("Red");
            }
            else
            {
                result.SetForeColorFromName("Green");
            }
            return result;
        }

        /// <summary>
        /// Only elements measured in "kg" are added; elements in other units are left out of the
        /// mass.
        /// </summary>
        public Quantity MasaSurowca
        {
            get
            {
                Quantity result = Quantity.Zero;
                foreach (RozDachElem el in PozycjeSurowcow)
                {
                    if (el.Ilosc.Symbol == "kg")
                    {
                        result += el.Ilosc;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Compared with MasaNetto: blue when below, red when above, green when equal.
        /// </summary>
        public DataAppearance GetAppearanceMasaSurowca()
        {
            DataAppearance result = new DataAppearance();
            if (MasaSurowca < Pozycja.MasaNetto)
            {
                result.SetForeColorFromName("Blue");
            }
            else if (MasaSurowca > Pozycja.MasaNetto)
            {
                result.SetForeColorFromName("Red");
            }
            else
            {
                result.SetForeColorFromName("Green");
            }
            return result;
        }


        public Quantity PozostalaIloscWyrobu
        {
            get
            {
                return Pozycja.Ilosc - SurowceIloscWyrobu;
            }
        }

        /// <summary>
        /// The norm mass is MasaNetto scaled by the share of product already covered. For example
        /// MasaNetto 200 kg, Ilosc 10 and 4 covered give 80 kg, and IloscBrakujacaNorma is then 120
        /// kg.
        /// </summary>
        public Quantity IloscNorma
        {
            get
            {
                return Pozycja.MasaNetto * (SurowceIloscWyrobu / Pozycja.Ilosc);
            }
        }
        public Quantity IloscBrakujacaNorma
        {
            get
            {
                return Pozycja.MasaNetto - IloscNorma;
            }
        }

        /// <summary>
        /// Goods with codes starting "BL.PS" give twice the quantity in mb (5 gives 10 mb), and a
        /// quantity already in mb is returned as is. Otherwise the value comes from the parent
        /// order position through PozZamDachuWorker. With UniBlach the parent is reached through
        /// the "Rozliczenie" and then "Zamówienie" relations, otherwise directly through the
        /// Handlowa relation. Any exception or missing parent yields zero.
        /// </summary>
        public Quantity IloscMB
        {
            get
            {
                if (Pozycja.Towar.Kod.StartsWith("BL.PS"))
                {
                    return new Quantity(Pozycja.Ilosc.Value * 2, "mb");
                }
                if (Pozycja.Ilosc.Symbol == "mb")
                {
                    return Pozycja.Ilosc;
                }
                else
                {
                    try
                    {
                        PozycjaDokHandlowego poz_zam = null;
                        if (CfgDachyConfigExtender.UniBlach)
                        {
                            poz_zam = Pozycja.Nadrzędne["Rozliczenie"].Pozycja.Nadrzędne["Zamówienie"].Pozycja;
                        }
                        else
                        {
                            poz_zam = Pozycja.Nadrzędne[TypRelacjiHandlowej.Handlowa];
                        }
                        if (poz_zam != null)
                        {
                            PozZamDachuWorker zamPozWrk = new PozZamDachuWorker();
                            zamPozWrk.Pozycja = poz_zam;
                            return zamPozWrk.IloscMB;
                        }
                    }
                    catch
                    {

                    }
                    return Quantity.Zero;
                }
            }
        }

        /// <summary>
        /// Acts only when the position has goods, the Foliowac or Antykondensat feature is set, it
        /// has no Folia elements yet and IloscMB is non-zero. Both material kinds are stored with
        /// type Folia, so a second call adds nothing. Warehouse "MP" is preferred, with the
        /// document's warehouse as fallback.
        /// </summary>
        public void DodajFolie(bool DontCalc=false)
        {
            if (Pozycja != null)
            {
                bool foliowac = (bool)(Pozycja).Features["Foliowac"];
                bool antykondensat = (bool)(Pozycja).Features["Antykondensat"];
                DachyExtModule module = DachyExtModule.GetInstance(Pozycja.Session);
                if (Pozycja.Towar != null && (foliowac || antykondensat) && PozycjeFolii.Count == 0 && IloscMB.Value != 0)
                {
                    Magazyn m = MagazynyModule.GetInstance(Pozycja.Session).Magazyny.WgSymbol["MP"];
                    if (m == null)
                    {
                        m = Pozycja.Dokument.Magazyn;
                    }

                    if (foliowac)
                    {
                        string kolor = (string)Pozycja.Towar.Features["Kolor"];
                        // A Kolor starting with "D" picks FO_MAT; every other colour picks FO_RAL.
                        string kod_towaru = RozliczenieExtender.FO_RAL;
                        if (kolor.StartsWith("D"))
                        {
                            kod_towaru = RozliczenieExtender.FO_MAT;
                        }
                        Towar towar_f = TowaryModule.GetInstance(Pozycja.Session).Towary.WgKodu[kod_towaru];
                        if (towar_f != null)
                        {
                            StanMagazynuWorker stan_mag = new StanMagazynuWorker();
                            stan_mag.Magazyn = m;
                            stan_mag.Towar = towar_f;
                            // The amount is the smaller of IloscMB and the warehouse stock, in the
                            // goods' own unit; for zero or negative stock no element is added.
                            Quantity folie_ile = new Quantity(Math.Min(IloscMB.Value, stan_mag.Stan.Value), towar_f.Jednostka.Kod);
                            if (folie_ile.Value > 0)
                            {
                                using (ITransaction tran = Pozycja.Session.Logout(true))
                                {
                                    // The static KierunekParm is set before the element is
                                    // constructed, and the instance direction is set again right
                                    // after.
                                    RozDachElem.KierunekParm = Soneta.Magazyny.KierunekPartii.Rozchód;
                                    RozDachElem folia = new RozDachElem(Pozycja);
                                    folia.Typ = TypElementuRozliczenia.Folia;
                                    folia.KierunekMagazynu = Soneta.Magazyny.KierunekPartii.Rozchód;
                                    folia.Magazyn = m;
                                    folia.DontCalc = DontCalc;
                                    module.RozDachElementy.AddRow(folia);
                                    folia.Towar = towar_f;
                                    folia.Ilosc = folie_ile;
                                    tran.CommitUI();
                                }
                            }
                        }
                    }

                    if (antykondensat)
                    {
                        // The Antykondensat branch follows the same steps with FO_FILC goods, so a
                        // position with both features gets two elements.
                        string kod_towaru = RozliczenieExtender.FO_FILC;
                        Towar towar_f = TowaryModule.GetInstance(Pozycja.Session).Towary.WgKodu[kod_towaru];
                        if (towar_f != null)
                        {
                            StanMagazynuWorker stan_mag = new StanMagazynuWorker();
                            stan_mag.Magazyn = m;
                            stan_mag.Towar = towar_f;
                            Quantity folie_ile = new Quantity(Math.Min(IloscMB.Value, stan_mag.Stan.Value), towar_f.Jednostka.Kod);
                            if (folie_ile.Value > 0)
                            {
                                using (ITransaction tran = Pozycja.Session.Logout(true))
                                {
                                    RozDachElem.KierunekParm = Soneta.Magazyny.KierunekPartii.Rozchód;
                                    RozDachElem folia = new RozDachElem(Pozycja);
                                    folia.Typ = TypElementuRozliczenia.Folia;
                                    folia.KierunekMagazynu = Soneta.Magazyny.KierunekPartii.Rozchód;
                                    folia.Magazyn = m;
                                    folia.DontCalc = DontCalc;
                                    module.RozDachElementy.AddRow(folia);
                                    folia.Towar = towar_f;
                                    folia.Ilosc = folie_ile;
                                    tran.CommitUI();
                                }
                            }
                        }
                    }



                }
            }
        }

        /// <summary>
        /// Goes up two Handlowa relations; any exception on the way, such as a missing parent,
        /// returns null.
        /// </summary>
        public Soneta.Handel.PozycjaDokHandlowego PozycjaZam
        {
            get
            {
                try
                {
                    return Pozycja.Nadrzędne[TypRelacjiHandlowej.Handlowa].Nadrzędne[TypRelacjiHandlowej.Handlowa];
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// First follows Korekcyjna parents up to the original position, then steps to its Handlowa
        /// parent unless that document's definition is "ROZ". For elements of that position with a
        /// realisation position, it takes the purchase value (the buffered one while the document
        /// is in the buffer), falling back to the element's Wartosc when that is zero. Rozchód adds
        /// and Przychód subtracts; for example issues of 100 and receipts of 30 give 70.
        /// </summary>
        public decimal WartoscNettoDokCalc
        {
            get
            {
                decimal result = 0;
                PozycjaDokHandlowego poz = this.Pozycja;
                while (poz.Nadrzędne[TypRelacjiHandlowej.Korekcyjna] != null)
                {
                    poz = poz.Nadrzędne[TypRelacjiHandlowej.Korekcyjna];
                }
                if (poz.Dokument.Definicja.Symbol != "ROZ")
                {
                    poz = poz.Nadrzędne[TypRelacjiHandlowej.Handlowa];
                }
                DachyExtModule module = DachyExtModule.GetInstance(this.Pozycja.Session);
                foreach (RozDachElem el in module.RozDachElementy.WgPozycja[poz])
                {
                    if (el.RealizacjaPozycja != null)
                    {
                        decimal wartosc = 0;
                        if (el.RealizacjaPozycja.Dokument.Bufor)
                        {
                            wartosc = el.RealizacjaPozycja.WartośćWCenieZakupuBufor;
                        }
                        else
                        {
                            wartosc = el.RealizacjaPozycja.WartośćWCenieZakupu;
                        }
                        if (wartosc == 0)
                        {
                            wartosc = el.Wartosc.Value;
                        }
                        if (el.KierunekMagazynu == Soneta.Magazyny.KierunekPartii.Rozchód)
                        {
                            result += wartosc;
                        }
                        else if (el.KierunekMagazynu == Soneta.Magazyny.KierunekPartii.Przychód)
                        {
                            result -= wartosc;
                        }
                    }
                }
                return result;
            }
        }


        /// <summary>
        /// A correction settlement works on the position it corrects. For a settlement, the
        /// Handlowa parent's NettoCy is returned when its KW feature is non-zero. Otherwise labour
        /// = base × WspRobocizna and department cost = (base + labour) × WspKosztyWydzialowe, all
        /// added to the base; for example base 100 with factors 0.2 and 0.1 gives 100 + 20 + 12 =
        /// 132. Other-cost and transport documents apply the same formula to the buffered purchase
        /// value; any other category gives zero.
        /// </summary>
        public Currency _korektaKosztyWartosc
        {
            get
            {
                CfgDachyConfigExtender cfg = new CfgDachyConfigExtender();
                cfg.Session = this.Pozycja.Session;
                PozycjaDokHandlowego pozRozliczenia = this.Pozycja;
                if (this.Pozycja.Dokument.Kategoria == DokumentHandlowyModuleExtender.KATEGORIA_ROZLCIENIE_KOREKTA)
                {
                    pozRozliczenia = this.Pozycja.Nadrzędne[TypRelacjiHandlowej.Korekcyjna];
                }
                if (pozRozliczenia.Dokument.Kategoria == DokumentHandlowyModuleExtender.KATEGORIA_ROZLICZENIE)
                {
                    PozycjaDokHandlowego poz = pozRozliczenia.Nadrzędne[TypRelacjiHandlowej.Handlowa];
                    Currency kw = (Currency)poz.Features["KW"];
                    Currency kr = (Currency)poz.Features["KR"];
                    if (kw.Value != 0)
                    {
                        return poz.NettoCy;
                    }
                    else
                    {
                        Currency result = poz.WartoscCy;
                        kr = result * cfg.WspRobocizna;
                        kw = (result + kr) * cfg.WspKosztyWydzialowe;
                        result = result + kr + kw;
                        return result;
                    }

                }
                else if (this.Pozycja.Dokument.Kategoria == DokumentHandlowyModuleExtender.KATEGORIA_KOSZTY_INNE || this.Pozycja.Dokument.Kategoria == DokumentHandlowyModuleExtender.KATEGORIA_KOSZTY_TRASPORT)
                {
                    Currency podst = (Currency)this.Pozycja.WartośćWCenieZakupuBufor;
                    Currency CenaRobocizna = podst * cfg.WspRobocizna;
                    Currency CenaWydzial = (podst + CenaRobocizna) * cfg.WspKosztyWydzialowe;
                    return podst + CenaRobocizna + CenaWydzial;
                }
                return Currency.Zero;
            }
        }

    }
}
