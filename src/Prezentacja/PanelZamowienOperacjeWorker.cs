/*
 * Turns order positions selected in a panel into follow-up commercial documents: WZ issues,
 * invoices or receipts, DD documents, reservations, MM transfers, production orders and a
 * settlement, and also approves or archives them. Most toolbar actions read the selected Pozycje
 * from the context and hand them to a static method. That method groups the positions, usually by
 * contractor and warehouse, creates one header document per group inside a Logout transaction, and
 * then fills it. Filling goes either through IRelacjeService with HandlerSet callbacks or by
 * adding position and relation rows directly. One PozycjaZamInfoWorker is reused per method: its
 * Pozycja is set first and its other properties are read afterwards. The results are moved with
 * PrzepiszSesje into the first position's session or the context session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Towary;
using Soneta.Types;
using Soneta.Magazyny;

namespace DachyExt {
    /// <summary>
    /// Toolbar actions over selected order positions. The instance actions use the context-supplied
    /// Pozycje and Cx. The static methods take their positions as a parameter and never read Cx.
    /// </summary>
    public class PanelZamowienOperacjeWorker
    {

        /// <summary>
        /// Per-login switch, shared by every instance because it is static. Only the presence of a
        /// Login key matters: the stored value is null and is never read. The entry lives only as
        /// long as its Login object, so the switch cannot outlive the login.
        /// </summary>
        public static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Login, object> nieUwzgledniajDostaw = new System.Runtime.CompilerServices.ConditionalWeakTable<Login, object>();

        /// <summary>
        /// Context whose session is used by WZ, MM and DowodDostawy for the delivery switch, the
        /// relation service and PrzepiszSesje.
        /// </summary>
        [Context()]
        public Context Cx { get; set; }

        /// <summary>
        /// Positions selected in the panel. Several methods read Pozycje[0] without a length check,
        /// so they expect at least one position.
        /// </summary>
        [Context]
        public PozycjaDokHandlowego[] Pozycje { get; set; }
        
        /// <summary>
        /// Invoice variant: paragon is false, so the symbol falls through to FF or FV unless the
        /// contractor is an EU entity.
        /// </summary>
        [Action("Faktura", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public object TworzFakture()
        {
            
            return TworzFaktureStatic( Pozycje,false);
        }
        /// <summary>
        /// Receipt variant: paragon is true, which only changes the symbol for contractors that are
        /// not EU entities.
        /// </summary>
        [Action("Paragon", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public object TworzParagon()
        {

            return TworzFaktureStatic(Pozycje,true);
        }
        /// <summary>
        /// Produces WZ documents for the positions first, approves them, and then makes one
        /// invoice-type document per contractor found on those WZ. Each invoice gets the
        /// contractor's WZ attached as children and the distinct Zaliczka documents of that
        /// contractor's selected positions attached as parents. Returns a single document, a
        /// ListaDokumentow when there are several, or null.
        /// </summary>
        public static object TworzFaktureStatic(PozycjaDokHandlowego[] Pozycje, Boolean paragon)
        {
            // The delivery switch is looked up for the login of the first position's session, so
            // Pozycje must not be empty.
            ListaDokumentow WZ = TworzWZNew(Pozycje, nieUwzgledniajDostaw.TryGetValue(Pozycje[0].Session.Login, out _));
            // Every WZ in the list is approved before being attached, both the newly built ones
            // and the existing ones TworzWZNew collected through worker.WZ.
            WZ.ZatwierdzWszystkie();
            // Groups the WZ by contractor without duplicates, so all WZ of one contractor end up
            // on a single invoice.
            Dictionary<Kontrahent, List<DokumentHandlowy>> wzWgKontrahenta = new Dictionary<Kontrahent, List<DokumentHandlowy>>();
            foreach (var dok in WZ.Dokumenty)
            {
                if (!wzWgKontrahenta.ContainsKey(dok.Kontrahent) )
                {
                    wzWgKontrahenta.Add(dok.Kontrahent, new List<DokumentHandlowy>());
                }
                if (wzWgKontrahenta.ContainsKey(dok.Kontrahent))
                {
                    if (!wzWgKontrahenta[dok.Kontrahent].Contains(dok)) {
                        wzWgKontrahenta[dok.Kontrahent].Add(dok);
                    }
                }
            }
            // Collects exactly one new document per contractor key.
            ListaDokumentow Doks = new ListaDokumentow();
            foreach (Kontrahent kontrahent in wzWgKontrahenta.Keys)
            {
                DokumentHandlowy FV = new DokumentHandlowy();
                HandelModule HM = Soneta.Handel.HandelModule.GetInstance(kontrahent.Session);
                using (ITransaction tr = kontrahent.Session.Logout(true)) 
                {
                    // The checks run in order and the first match wins. An EU contractor gets WDT
                    // even in receipt mode. A receipt for anyone else gets PAR. A company gets FF
                    // only when not in receipt mode, and every other case keeps FV.
                    String Symbol = "FV";
                    if (kontrahent.RodzajPodmiotu==RodzajPodmiotu.WspolnotaEuropejska)
                    {Symbol= "WDT"; }
                    else if(paragon)
                    {Symbol= "PAR";  }
                    else if(kontrahent.StatusPodmiotu==StatusPodmiotu.Firma){ Symbol = "FF";  }



                    FV.Definicja = HM.DefDokHandlowych.WgSymbolu[Symbol];
                    // The warehouse comes from the contractor's first WZ, even if later WZ of that
                    // contractor use another warehouse.
                    FV.Magazyn = wzWgKontrahenta[kontrahent][0].Magazyn;
                    // Definicja and Magazyn are assigned before AddRow and Kontrahent after it,
                    // the same pattern as the WZ headers built below.
                    HM.DokHandlowe.AddRow(FV);
                    FV.Kontrahent = kontrahent;
                    tr.CommitUI();
                }
                IRelacjeService relacjeService = (IRelacjeService)kontrahent.Session.GetService(typeof(IRelacjeService));
                // The document callback points each join at the FV created above instead of a new
                // document. The position callback marks every position of the target for copying
                // with its whole remaining quantity. A single RelacjaPozycjiWorker is re-pointed
                // at each position in turn.
                HandlerSet wybierzDokumenty = new HandlerSet
                {
                    WybierzDokumentyCallback = p => p.DokumentWybrany = FV,
                    WybierzPozycjeCallback = (docelowy) =>
                    {
                        RelacjaPozycjiWorker relacjaPozycji = new RelacjaPozycjiWorker { Docelowy = docelowy };
                        foreach (var pozycja in docelowy.Pozycje)
                        {
                            relacjaPozycji.Pozycja = pozycja;
                            relacjaPozycji.Kopiuj = true;
                            relacjaPozycji.Ilość = relacjaPozycji.Pozostało;
                        }
                    } 
                    
                };
                // Each WZ is joined on its own under the relation named "Faktura". Because of the
                // callback above, a contractor with three WZ ends up with three joins into the
                // same FV.
                foreach (var wz in wzWgKontrahenta[kontrahent]) {
                    relacjeService.DolaczPodrzednyIndywidualny(new[] { wz }, "Faktura", null, wybierzDokumenty);
                }

                // Gathers the distinct Zaliczka documents of the selected positions that belong to
                // this contractor's orders. Positions of other contractors are skipped by the
                // comparison below.
                List<DokumentHandlowy> lista = new List<DokumentHandlowy>();
                foreach (var pozycja in Pozycje)
                {
                    PozycjaZamInfoWorker worker = new PozycjaZamInfoWorker();
                    if (pozycja.Dokument.Kontrahent == kontrahent ) {
                        worker.Pozycja = pozycja;
                        if (worker.Zaliczka != null)
                        {
                            if (!lista.Contains(worker.Zaliczka))
                            {
                                lista.Add(worker.Zaliczka);
                            }
                        }
                    }
                }
                // Each Zaliczka is attached as a parent of the FV through "Faktura zaliczkowa".
                // The callback selects that document and then ticks every offered advance document
                // that is not a correction, leaving corrections unselected.
                foreach (DokumentHandlowy zaliczka in lista) {
                    HandlerSet wybierzZaliczke = new HandlerSet
                    {
                        WybierzDokumentyCallback = p => p.DokumentyWybrane = new[] { zaliczka },
                        WybierzDokumentyZaliczkoweCallback = (docelowy) =>
                        {
                            Soneta.Handel.Zaliczki.DokumentHandlowyRealizacjaZaliczkiWorker realizacjaZaliczki = new Soneta.Handel.Zaliczki.DokumentHandlowyRealizacjaZaliczkiWorker { Docelowy = docelowy };
                            foreach (var dokZaliczkowy in from DokumentHandlowy i in docelowy.DokumentyZaliczkowe select i)
                            {
                                realizacjaZaliczki.Dokument = dokZaliczkowy;
                                realizacjaZaliczki.Wybrany = !dokZaliczkowy.Korekta;
                            }
                        }

                    };
                    relacjeService.DolaczNadrzedny(new[]{FV}, "Faktura zaliczkowa", null, wybierzZaliczke);
                }

                Doks.Dodaj(FV);
            }
            if (Doks != null)
            {
                // The invoices are moved into the positions' session. Callers then get a single
                // document, the list when there are several, or null when no contractor produced
                // one.
                Doks.PrzepiszSesje(Pozycje[0].Session);
                if (Doks.Dokumenty.Count > 1)
                {
                    return Doks;
                }
                else if (Doks.Dokumenty.Count == 1)
                {
                    return Doks.Dokumenty[0];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Builds DD documents in a separately created session. Selected positions that already
        /// have a DD position contribute that DD document. The rest are grouped by their order's
        /// contractor, and a collective DD is created for each group from its orders. The separate
        /// session is saved, and the results are moved into the context session.
        /// </summary>
        [Action("Dowód dostawy", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public object DowodDostawy()
        {
            List<PozycjaDokHandlowego> PozycjeBezDD = new List<PozycjaDokHandlowego>();
            PozycjaZamInfoWorker worker = new PozycjaZamInfoWorker();
            ListaDokumentow ListaDD = new ListaDokumentow();
            if (Pozycje.Length > 0)
            {
                // Every lookup and creation below happens in this new session built from the same
                // login, and it is persisted only by db.Save at the end.
                using (var db = Pozycje[0].Session.Login.CreateSession(false, false))
                {
                    HandelModule HM = Soneta.Handel.HandelModule.GetInstance(db);
                    foreach (PozycjaDokHandlowego p in Pozycje)
                    {
                        // Reloads each selected row by ID so the worker and the relation calls
                        // operate on objects of db rather than the context session.
                        PozycjaDokHandlowego _p = HM.PozycjeDokHan[p.ID];
                        worker.Pozycja = _p;
                        if (worker.PozycjaDD != null)
                        {
                            ListaDD.Dodaj(worker.PozycjaDD.Dokument);
                        }
                        else
                        {
                            PozycjeBezDD.Add(_p);
                        }
                    }
                    // Maps each contractor to its distinct orders that still have positions
                    // without a DD.
                    Dictionary<Kontrahent, List<DokumentHandlowy>> dict = new Dictionary<Kontrahent, List<DokumentHandlowy>>();
                    foreach (PozycjaDokHandlowego p in PozycjeBezDD)
                    {
                        if (!dict.ContainsKey(p.Dokument.Kontrahent))
                            dict.Add(p.Dokument.Kontrahent, new List<DokumentHandlowy>());
                        if (dict.ContainsKey(p.Dokument.Kontrahent))
                        {
                            if (!dict[p.Dokument.Kontrahent].Contains(p.Dokument))
                                dict[p.Dokument.Kontrahent].Add(p.Dokument);
                        }
                    }
                    foreach (Kontrahent kontrahent in dict.Keys)
                    {
                        DokumentHandlowy[] zamowienia = dict[kontrahent].ToArray();
                        IRelacjeService relacjeService = (IRelacjeService)Cx.Session.GetService(typeof(IRelacjeService));
                        // Creates new collective child documents under the relation named "DD"
                        // from all of the contractor's orders at once, which is why the position
                        // callback must filter.
                        DokumentHandlowy[] noweDD = relacjeService.NowyPodrzednyZbiorczy(zamowienia, "DD", null, new HandlerSet
                        {
                            WybierzPozycjeCallback = (docelowy) =>
                            {
                                RelacjaPozycjiWorker relacjaPozycji = new RelacjaPozycjiWorker { Docelowy = docelowy };
                                foreach (var pozycja in docelowy.Pozycje)
                                {
                                    relacjaPozycji.Pozycja = pozycja;
                                    // Only positions still without a DD and with a positive
                                    // remaining quantity are copied, and they take their full
                                    // remainder. For example, in an order whose position A already
                                    // has a DD and whose position B does not, only B is copied.
                                    relacjaPozycji.Kopiuj = PozycjeBezDD.Contains(pozycja) && relacjaPozycji.Pozostało.IsPlus;
                                    if (relacjaPozycji.Kopiuj)
                                    {
                                        relacjaPozycji.Ilość = relacjaPozycji.Pozostało;
                                    }
                                }
                            }
                        });
                        ListaDD.DodajTablice(noweDD);
                    }
                    // Saving commits the new DD documents. Until then they exist only in db.
                    db.Save();
                }
            }

            // Moves the collected DD documents into the context session before they are returned.
            // The same one, many or null convention applies.
            ListaDD.PrzepiszSesje(Cx.Session);
            if (ListaDD.Dokumenty.Count > 1)
            {
                return ListaDD;
            }
            else if (ListaDD.Dokumenty.Count == 1)
            {
                return ListaDD.Dokumenty[0];
            }
            return null;
        }

        /// <summary>
        /// Tests membership by ID rather than by object identity, so two objects for the same row
        /// still match. Returns false for an empty list. The scan is linear in the list length.
        /// </summary>
        public static bool ZawieraPozycje(List<PozycjaDokHandlowego> Pozycje, PozycjaDokHandlowego p) {
            foreach (PozycjaDokHandlowego pp in Pozycje) {
                if (pp.ID == p.ID) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds WZ documents using this login's delivery switch. Returns the single document when
        /// there is exactly one, otherwise the list, even when it is empty.
        /// </summary>
        [Action("WZ", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public object WZ()
        {
            ListaDokumentow lista = TworzWZNew(Pozycje, nieUwzgledniajDostaw.TryGetValue(Cx.Session.Login, out _));
            lista.PrzepiszSesje(Cx.Session);  
            
            if (lista != null && lista.Dokumenty.Count == 1)
            {
                return lista.Dokumenty[0];
            }
            return lista;
        }

        /// <summary>
        /// Main WZ builder. Positions pass the isZO/isZF filter, and those that already have a WZ
        /// contribute that document. The rest are grouped by (contractor, warehouse), their
        /// reservations are withdrawn when stock covers them, and one WZ per group is created.
        /// Positions and relation rows are added to it directly, and a delivery link is attached
        /// unless NieUwzgledniajDostawy is true.
        /// </summary>
        public static ListaDokumentow TworzWZNew(PozycjaDokHandlowego[] Pozycje, Boolean NieUwzgledniajDostawy)
        {
            
            Dictionary<Tuple<Kontrahent, Magazyn>, List<PozycjaDokHandlowego>> Lista = new Dictionary<Tuple<Kontrahent, Magazyn>, List<PozycjaDokHandlowego>>();
            ListaDokumentow Doks = new ListaDokumentow();
            List<PozycjaDokHandlowego> PozycjeBezWZ = new List<PozycjaDokHandlowego>();
            PozycjaZamInfoWorker worker = new PozycjaZamInfoWorker();
            foreach (PozycjaDokHandlowego p in Pozycje)
            {
                worker.Pozycja = p;
                // A position is kept if it is isZF, or if it is isZO without a PozycjaZF. An isZO
                // position that already has a PozycjaZF is skipped.
                if (!((worker.isZO && worker.PozycjaZF == null)|| worker.isZF))
                    continue;
                if (worker.PozycjaWZ != null)
                {
                    Doks.Dodaj(worker.WZ);
                }
                else
                {
                    // Only positions whose stock covers their quantity have their reservation
                    // withdrawn. With stock 5 and quantity 8 the position is still grouped below,
                    // but it keeps its reservation and is not copied to the WZ.
                    if ((worker.isZO && worker.StanMagazynowy.Value >= p.Ilosc.Value) || (worker.isZF && worker.StanMagazynowyFiia.Value >= p.Ilosc.Value))
                        PozycjeBezWZ.Add(p);
                    // Tuple equality compares its items, so two positions with the same contractor
                    // and warehouse land in the same group.
                    Tuple<Kontrahent, Magazyn> tuple = null;
                    if (worker.isZO)
                    {
                        // isZO positions issue from MagazynRozchodow, and isZF positions use
                        // MagazynFilia.
                        tuple = new Tuple<Kontrahent, Magazyn>(p.Dokument.Kontrahent, worker.MagazynRozchodow);
                    }
                    else if (worker.isZF)
                    {
                        tuple = new Tuple<Kontrahent, Magazyn>(p.Dokument.Kontrahent, worker.MagazynFilia);
                    }
                    if (tuple != null)
                    {
                        if (!Lista.ContainsKey(tuple))
                        {
                            Lista.Add(tuple, new List<PozycjaDokHandlowego>());
                        }
                        if (!Lista[tuple].Contains(p))
                        {
                            Lista[tuple].Add(p);
                        }
                    }
                }
            }
            // Reservations are withdrawn before any WZ exists, so the stock re-read in the
            // position loop below is taken after they are gone.
            CofnijRezerwacje(PozycjeBezWZ);
            
            foreach (Tuple<Kontrahent, Magazyn> MagKnt in Lista.Keys)
            {
                DokumentHandlowy WZ = new DokumentHandlowy();
                HandelModule HM = Soneta.Handel.HandelModule.GetInstance(MagKnt.Item1.Session);
                // The default relation definition is fetched by a fixed key and is replaced only
                // for warehouses whose symbol starts with F.
                DefRelacjiHandlowej Relacja = HM.DefRelHandlowych[126];
                using (ITransaction transaction = MagKnt.Item1.Session.Logout(true))
                {
                    // The definition is chosen by the warehouse symbol, and the first matching
                    // branch wins: MWG gives WZW, RozliczenieExtender.MAG_ODPADOW gives WZO, a
                    // symbol such as "F1" gives WZF with the alternative relation, and anything
                    // else gives WZT.
                    if (MagKnt.Item2.Symbol == "MWG")
                    {
                        WZ.Definicja = HM.DefDokHandlowych.WgSymbolu["WZW"];
                    }
                    else if (MagKnt.Item2.Symbol == RozliczenieExtender.MAG_ODPADOW)
                    {
                        WZ.Definicja = HM.DefDokHandlowych.WgSymbolu["WZO"];
                    }
                    else if (MagKnt.Item2.Symbol.StartsWith("F"))
                    {
                        Relacja = HM.DefRelHandlowych[135];
                        WZ.Definicja = HM.DefDokHandlowych.WgSymbolu["WZF"];
                    }
                    else
                    {
                        WZ.Definicja = HM.DefDokHandlowych.WgSymbolu["WZT"];
                    }
                    WZ.Magazyn = MagKnt.Item2;
                    HM.DokHandlowe.AddRow(WZ);
                    WZ.Kontrahent = MagKnt.Item1;
                    transaction.CommitUI();
                }
                // Holds one copying relation per source order for this WZ, so later positions of
                // the same order reuse it instead of adding a second relation.
                var dict = new Dictionary<DokumentHandlowy, RelacjaHandlowa>();
                foreach (var item in Lista[MagKnt])
                {
                    //sprawdza czy są odpowiednie stany
                    
                    worker.Pozycja = item;
                    Quantity Stan = worker.StanMagazynowy;
                    Quantity StanFil = worker.StanMagazynowyFiia;
                    // Repeats the stock test from the grouping pass. Only positions that pass get
                    // a WZ position, so a group where none pass leaves a WZ header without
                    // positions.
                    if ((worker.isZO && worker.StanMagazynowy.Value >= item.Ilosc.Value)|| (worker.isZF && worker.StanMagazynowyFiia.Value >= item.Ilosc.Value))
                    {
                        // The new position copies the goods, quantity and currency value of the
                        // order position, and it is added inside its own transaction.
                        PozycjaDokHandlowego p = new PozycjaDokHandlowego(WZ);
                        using (ITransaction transaction = WZ.Session.Logout(true))
                        {
                            HM.PozycjeDokHan.AddRow(p);
                            p.Towar = item.Towar;
                            p.Ilosc = item.Ilosc;
                            p.WartoscCy = item.WartoscCy;
                            if (!dict.ContainsKey(item.Dokument))
                            {
                                RelacjaHandlowa r = new RelacjaHandlowa.Kopiowania(Relacja, item.Dokument, WZ);
                                HM.RelacjeHandlowe.AddRow(r);
                                dict.Add(item.Dokument, r);
                            }
                            // Links the order position to the new WZ position under the relation
                            // shared by that order.
                            PozycjaRelacjiHandlowej rel = new PozycjaRelacjiHandlowej(dict[item.Dokument], item, p, false);
                            HM.PozRelHandlowej.AddRow(rel);

                            transaction.CommitUI();
                        }
                        // The delivery link is skipped entirely when the caller's login has the
                        // switch set.
                        if (!NieUwzgledniajDostawy)
                        {
                            // Runs in a separate transaction. Any exception here is caught and
                            // discarded, so the WZ position stays in place without a Dostawa.
                            try
                            {
                                using (ITransaction transaction = WZ.Session.Logout(true))
                                {
                                    // isZO positions take PozycjaPWP and isZF positions take
                                    // PozycjaMMP. When the matching one is null, Dostawa is left
                                    // unset.
                                    if (worker.PozycjaPWP != null && worker.isZO)
                                    {
                                        p.Dostawa = worker.PozycjaPWP;
                                    }
                                    else if (worker.isZF)
                                    {
                                        if (worker.PozycjaMMP != null)
                                        {
                                            p.Dostawa = worker.PozycjaMMP;
                                        }
                                    }
                                    transaction.CommitUI();
                                }
                            }
                            catch (Exception) {
                                
                            }
                        }
                    }
                    
                }
                
                Doks.Dodaj(WZ);
            }


            // The guard avoids reading Pozycje[0] for an empty input, in which case an empty list
            // is returned.
            if (Pozycje.Length > 0)
                Doks.PrzepiszSesje(Pozycje[0].Session);
            return Doks;
        }
        
        /// <summary>
        /// Alternative WZ builder based on IRelacjeService. It applies the same isZO/isZF filter
        /// and the same reuse of existing WZ, but it groups whole order documents by (contractor,
        /// warehouse). It joins each order into that group's WZ, copying only the selected
        /// positions, and then sets Dostawa from PozycjaPWP for every resulting WZ position. It
        /// expects a non-empty Pozycje.
        /// </summary>
        public static ListaDokumentow TworzWZNew2(PozycjaDokHandlowego[] Pozycje)
        {
            Dictionary<Tuple<Kontrahent, Magazyn>, List<DokumentHandlowy>> Lista = new Dictionary<Tuple<Kontrahent, Magazyn>, List<DokumentHandlowy>>();
            ListaDokumentow Doks = new ListaDokumentow();
            List<PozycjaDokHandlowego> PozycjeBezWZ = new List<PozycjaDokHandlowego>();
            PozycjaZamInfoWorker worker = new PozycjaZamInfoWorker();
            foreach (PozycjaDokHandlowego p in Pozycje)
            {
                worker.Pozycja = p;
                
                if (!((worker.isZO && worker.PozycjaZF == null) || worker.isZF))
                    continue;
                if (worker.PozycjaWZ != null)
                {
                    Doks.Dodaj(worker.WZ);
                }
                else
                {
                    // Unlike TworzWZNew, every position without a WZ has its reservation
                    // withdrawn, with no stock test.
                    PozycjeBezWZ.Add(p);

                    Tuple<Kontrahent, Magazyn> tuple = null;
                    if (worker.isZO)
                    {
                        tuple = new Tuple<Kontrahent, Magazyn>(p.Dokument.Kontrahent, worker.MagazynRozchodow);
                    }
                    else if (worker.isZF )
                    {
                        tuple = new Tuple<Kontrahent, Magazyn>(p.Dokument.Kontrahent, worker.MagazynFilia);
                    }
                     
                    if (tuple != null) {
                        if (!Lista.ContainsKey(tuple))
                        {
                            Lista.Add(tuple, new List<DokumentHandlowy>());
                        }
                        // The group stores distinct order documents, because the relation service
                        // joins documents rather than positions.
                        if (!Lista[tuple].Contains(p.Dokument))
                        {
                            Lista[tuple].Add(p.Dokument);
                        }
                    }
                    
                }
            }
            CofnijRezerwacje(PozycjeBezWZ);

            foreach (Tuple<Kontrahent, Magazyn> MagKnt in Lista.Keys)
            {
                
                DokumentHandlowy WZ = new DokumentHandlowy();
                HandelModule HM = Soneta.Handel.HandelModule.GetInstance(MagKnt.Item1.Session);
                using (ITransaction transaction = MagKnt.Item1.Session.Logout(true))
                {
                    if (MagKnt.Item2.Symbol == "MWG")
                    {
                        WZ.Definicja = HM.DefDokHandlowych.WgSymbolu["WZW"];
                    }
                    else if (MagKnt.Item2.Symbol == RozliczenieExtender.MAG_ODPADOW)
                    {
                        WZ.Definicja = HM.DefDokHandlowych.WgSymbolu["WZO"];
                    }
                    else if (MagKnt.Item2.Symbol.StartsWith("F"))
                    {
                        WZ.Definicja = HM.DefDokHandlowych.WgSymbolu["WZF"];
                    }
                    else
                    {
                        WZ.Definicja = HM.DefDokHandlowych.WgSymbolu["WZT"];
                    }
                    WZ.Magazyn = MagKnt.Item2;
                    HM.DokHandlowe.AddRow(WZ);
                    WZ.Kontrahent = MagKnt.Item1;
                    transaction.CommitUI();
                }
                IRelacjeService relacjeService = (IRelacjeService)MagKnt.Item1.Session.GetService(typeof(IRelacjeService));
                
                // The document callback targets the WZ created above. The position callback
                // decides for each position which ones are copied with their full remainder.
                HandlerSet wybierzDokumenty = new HandlerSet
                {
                    WybierzDokumentyCallback = p => p.DokumentWybrany = WZ,
                    WybierzPozycjeCallback = (docelowy) =>
                    {
                        RelacjaPozycjiWorker relacjaPozycji = new RelacjaPozycjiWorker { Docelowy = docelowy };
                        foreach (var pozycja in docelowy.Pozycje)
                        {
                            // The target's warehouse is set to the WZ warehouse inside the loop,
                            // before each position's Kopiuj is decided.
                            docelowy.Magazyn = WZ.Magazyn;
                            relacjaPozycji.Pozycja = pozycja;
                            // The conditions are evaluated left to right. A position with
                            // remaining 3 that was selected but has Dostępne 0 is not copied, and
                            // neither is one that was never selected.
                            relacjaPozycji.Kopiuj = relacjaPozycji.Pozostało.IsPlus && ZawieraPozycje(PozycjeBezWZ, pozycja) && relacjaPozycji.Dostępne.IsPlus;
                            if (relacjaPozycji.Kopiuj)
                            {
                                relacjaPozycji.Ilość = relacjaPozycji.Pozostało;
                            }
                        }
                    },
                    WybierzDostawyCallback = (dw) =>
                    {

                    }
                    
                };
                // Each order of the group is joined individually, and all of them land in the same
                // WZ through the callback.
                foreach (var item in Lista[MagKnt])
                {
                    relacjeService.DolaczPodrzednyIndywidualny(new[] { item }, "Wydanie", null, wybierzDokumenty);
                }
                
                foreach (PozycjaDokHandlowego p in WZ.Pozycje)
                {
                    using (ITransaction transaction = WZ.Session.Logout(true))
                    {
                        // Finds each WZ position's parent order position through the "Zamówienie"
                        // relation and points the worker at it to look up PozycjaPWP.
                        PozycjaDokHandlowego pozycjaZam = p.Nadrzędne["Zamówienie"].Pozycja;
                        worker.Pozycja = pozycjaZam;
                        if (worker.PozycjaPWP != null)
                        {
                            p.Dostawa = worker.PozycjaPWP;
                        }
                        transaction.CommitUI();
                    }
                }
                Doks.Dodaj(WZ);
            }
            

            Doks.PrzepiszSesje(Pozycje[0].Session);
            return Doks;
        }
        /// <summary>
        /// WZ builder that goes through reservations. It reserves the selected positions that have
        /// no WZ, and groups their reservation documents and reservation positions by the
        /// reservation's contractor and warehouse. It then creates collective WZ documents from
        /// each group's reservations, copying only the reservation positions tied to the selection.
        /// </summary>
        public static ListaDokumentow TworzWZ(PozycjaDokHandlowego[] Pozycje) { 
            ListaDokumentow Doks = new ListaDokumentow();
            Dictionary<Tuple<Kontrahent, Magazyn>, Tuple<List<DokumentHandlowy>, List<PozycjaDokHandlowego>>> Lista = new Dictionary<Tuple<Kontrahent, Magazyn>, Tuple<List<DokumentHandlowy>, List<PozycjaDokHandlowego>>>();
            List<PozycjaDokHandlowego> PozycjeBezRezerwacji = new List<PozycjaDokHandlowego>();
            List<PozycjaDokHandlowego> PozycjeBezWZ = new List<PozycjaDokHandlowego>();
            PozycjaZamInfoWorker worker = new PozycjaZamInfoWorker();
            
            foreach (PozycjaDokHandlowego p in Pozycje)
            {
                worker.Pozycja = p;
                // Positions without a WZ position go to PozycjeBezRezerwacji, despite the name.
                // Positions that have one contribute that WZ document.
                if(worker.PozycjaWZ == null)
                {
                    PozycjeBezRezerwacji.Add(p);
                }
                else
                {
                    Doks.Dodaj(worker.PozycjaWZ.Dokument);
                }
            }
            // Reservations must exist first because the grouping loop below reads
            // worker.Rezerwacja and worker.PozycjaRezerwacja for each position.
            RezerwujPozycje(PozycjeBezRezerwacji.ToArray());
            foreach (PozycjaDokHandlowego p in PozycjeBezRezerwacji)
            {
                worker.Pozycja = p;
                Tuple<Kontrahent, Magazyn> TuKnMg = new Tuple<Kontrahent, Magazyn>(worker.Rezerwacja.Kontrahent, worker.Rezerwacja.Magazyn);
                if (!Lista.ContainsKey(TuKnMg))
                {
                    Lista.Add(TuKnMg, new Tuple<List<DokumentHandlowy>, List<PozycjaDokHandlowego>>(new List<DokumentHandlowy>(), new List<PozycjaDokHandlowego>()));
                }
                if (Lista.ContainsKey(TuKnMg))
                {
                    if (!Lista[TuKnMg].Item1.Contains(worker.Rezerwacja))
                    {
                        Lista[TuKnMg].Item1.Add(worker.Rezerwacja);
                    }
                }
                // Item2 holds reservation positions rather than order positions, and the copy
                // callback matches against them by ID.
                Lista[TuKnMg].Item2.Add(worker.PozycjaRezerwacja);
            }
            foreach (Tuple<Kontrahent, Magazyn> MagKnt in Lista.Keys)
            {
                
                DokumentHandlowy[] rezerwacje = Lista[MagKnt].Item1.ToArray();
                // Each group received a reservation document when it was created, so rezerwacje[0]
                // always exists here.
                IRelacjeService relacjeService = (IRelacjeService)rezerwacje[0].Session.GetService(typeof(IRelacjeService));
                DokumentHandlowy[] noweWZ = relacjeService.NowyPodrzednyZbiorczy(rezerwacje, "WZ 2", null, new HandlerSet
                {
                    WybierzPozycjeCallback = (docelowy) =>
                    {
                        RelacjaPozycjiWorker relacjaPozycji = new RelacjaPozycjiWorker { Docelowy = docelowy };
                        foreach (var pozycja in docelowy.Pozycje)
                        {
                            relacjaPozycji.Pozycja = pozycja;
                            // A reservation position is copied with its whole remainder only when
                            // it is one of this group's recorded positions.
                            relacjaPozycji.Kopiuj = ZawieraPozycje(Lista[MagKnt].Item2, pozycja);
                            if (relacjaPozycji.Kopiuj)
                            {
                                relacjaPozycji.Ilość = relacjaPozycji.Pozostało;
                            }
                        }
                    }
                });
                Doks.DodajTablice(noweWZ);
            }
            Doks.PrzepiszSesje(Pozycje[0].Session);
            return Doks;
        }
        
        [Action("Zlecenie", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public object Zlecenia()
        {
            return ZleceniaFN(Pozycje);
        }
        /// <summary>
        /// For each selected position whose ZlecajNaProdukcje feature is true, a service without an
        /// existing order gets a new one from
        /// FunkcjaGenerujZlecenieProdukcyjne.TworzZlecpDlaPozycji. In every other case the worker's
        /// existing Zlecenie is added. Positions whose feature is false are ignored.
        /// </summary>
        public static object ZleceniaFN(PozycjaDokHandlowego[] Pozycje) {
            if (Pozycje.Length > 0)
            {
                ListaDokumentow Doks = new ListaDokumentow();
                PozycjaZamInfoWorker worker = new PozycjaZamInfoWorker();
                foreach (PozycjaDokHandlowego p in Pozycje)
                {
                    worker.Pozycja = p;
                    // The feature value is unboxed to Boolean, so it must hold a boolean.
                    if ((Boolean)p.Features["ZlecajNaProdukcje"])
                    {
                        if (p.Towar.Typ == TypTowaru.Usługa && worker.Zlecenie == null)
                        {
                            Doks.Dodaj(FunkcjaGenerujZlecenieProdukcyjne.TworzZlecpDlaPozycji(p));
                        }
                        else
                        {
                            Doks.Dodaj(worker.Zlecenie);
                        }
                    }
                }
                // Same return convention as the other actions. Empty input returns null without
                // creating anything.
                if (Doks != null)
                {
                    Doks.PrzepiszSesje(Pozycje[0].Session);
                    if (Doks.Dokumenty.Count > 1)
                    {
                        return Doks;
                    }
                    else if (Doks.Dokumenty.Count == 1)
                    {
                        return Doks.Dokumenty[0];
                    }
                }
                return null;
            }
            return null;
        }
        [Action("Rozlicz", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public DokumentHandlowy Rozlicz()
        {
            return RozliczFN(Pozycje);
        }
        /// <summary>
        /// Creates one settlement document in warehouse MP with the RozliczeniaViewInfo.ROZ_DEF
        /// definition. It then passes each selected position's Zlecenie to
        /// RozliczenieWorker.DodajZlecenieFN, or the position's order document when there is no
        /// Zlecenie. Returns null for null or empty input.
        /// </summary>
        public static DokumentHandlowy RozliczFN(PozycjaDokHandlowego[] Pozycje) {
            DokumentHandlowy Rozliczenie = null;
            
            if (Pozycje != null && Pozycje.Length > 0)
            {
                Session Ses = Pozycje[0].Session;
                using (ITransaction Transaction = Ses.Logout(true))
                {


                    Rozliczenie = new DokumentHandlowy();
                    Rozliczenie.Magazyn = MagazynyModule.GetInstance(Ses).Magazyny.WgSymbol["MP"];
                    Rozliczenie.Definicja = HandelModule.GetInstance(Ses).DefDokHandlowych.WgSymbolu[RozliczeniaViewInfo.ROZ_DEF];
                    HandelModule.GetInstance(Ses).DokHandlowe.AddRow(Rozliczenie);
                    Transaction.CommitUI();
                }
                RozliczenieWorker rozliczenieWorker = new RozliczenieWorker();
                // The worker is bound to the new document before anything is added to it.
                rozliczenieWorker.Dokument = Rozliczenie;

                PozycjaZamInfoWorker worker = new PozycjaZamInfoWorker();
                foreach (PozycjaDokHandlowego p in Pozycje)
                {
                    worker.Pozycja = p;
                    if (worker.Zlecenie != null)
                    {
                        rozliczenieWorker.DodajZlecenieFN(worker.Zlecenie);
                    }
                    else
                    {
                        rozliczenieWorker.DodajZlecenieFN(p.Dokument);
                    }
                }
            }
            if (Rozliczenie != null)
            {
                // Rozliczenie is non-null only when the guarded block ran, so Pozycje[0] exists
                // here. The document is re-read by ID through that position's module.
                return Pozycje[0].Module.DokHandlowe[Rozliczenie.ID];
            }
            return null;
        }
        
        /// <summary>
        /// Returns null when there are no positions, when reservations are turned off in the
        /// configuration, or when the resulting list is empty.
        /// </summary>
        [Action("Rezerwuj", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public object RezerwujPozycje()
        {
            ListaDokumentow Lista = RezerwujPozycje(this.Pozycje);
            if (Lista != null)
            {
                if (Lista.Dokumenty.Count > 1)
                {
                    return Lista;
                }
                else if (Lista.Dokumenty.Count == 1)
                {
                    return Lista.Dokumenty[0];
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null for empty input or when CfgDachyConfigExtender.UzywajRezerwacji is false.
        /// Existing reservations are collected. The remaining positions are grouped by (order
        /// document, MagazynRozchodow), and one reservation document per group is filled through
        /// the "Rezerwacja" relation. Each new reservation position then gets its Dostawa from the
        /// order position's PozycjaPWP.
        /// </summary>
        public static ListaDokumentow RezerwujPozycje(PozycjaDokHandlowego[] Pozycje) {

            if (Pozycje == null || Pozycje.Length < 1)
            {
                return null;
            }
            // The switch is read from the login's configuration session, not from the document
            // session.
            CfgDachyConfigExtender cfgDachyConfigExtender = new CfgDachyConfigExtender();
            cfgDachyConfigExtender.Session = Pozycje[0].Session.Login.ConfigSession;
            if (!cfgDachyConfigExtender.UzywajRezerwacji)
            {
                return null;
            }
            PozycjaZamInfoWorker worker = new PozycjaZamInfoWorker();

            Dictionary<Tuple<DokumentHandlowy, Magazyn>, List<PozycjaDokHandlowego>> dict = new Dictionary<Tuple<DokumentHandlowy, Magazyn>, List<PozycjaDokHandlowego>>();
            List<PozycjaDokHandlowego> PozycjeBezRezerwacji = new List<PozycjaDokHandlowego>();
            ListaDokumentow Doks = new ListaDokumentow();
            foreach (PozycjaDokHandlowego p in Pozycje) {
                worker.Pozycja = p;
                if (worker.Rezerwacja == null)
                {
                    PozycjeBezRezerwacji.Add(p);
                }
                else
                { 
                    Doks.Dodaj(worker.Rezerwacja);
                }
            }
            foreach (PozycjaDokHandlowego item in PozycjeBezRezerwacji) {
                worker.Pozycja = item;
                // The key is the order plus warehouse, so an order whose positions issue from two
                // warehouses yields two reservation documents.
                Tuple<DokumentHandlowy, Magazyn> zamInfo = new Tuple<DokumentHandlowy, Magazyn>(item.Dokument, worker.MagazynRozchodow);
                if (!dict.ContainsKey(zamInfo)) {
                    dict.Add(zamInfo, new List<PozycjaDokHandlowego>());
                }
                dict[zamInfo].Add(item);
            }
           
            foreach (Tuple<DokumentHandlowy, Magazyn> zamInfo in dict.Keys)
            {
                    
                    HandelModule HM = Soneta.Handel.HandelModule.GetInstance(zamInfo.Item1.Session);
                    DokumentHandlowy rezerwacja = new DokumentHandlowy();
                    using (ITransaction transaction = zamInfo.Item1.Session.Logout(true))
                    {
                        rezerwacja.Magazyn = zamInfo.Item2;
                        // Warehouse MH uses the RTH definition, and every other warehouse uses RD.
                        if (zamInfo.Item2.Symbol == "MH")
                        {
                            rezerwacja.Definicja = zamInfo.Item1.Module.DefDokHandlowych.WgSymbolu["RTH"];
                        }
                        else
                        {
                            rezerwacja.Definicja = zamInfo.Item1.Module.DefDokHandlowych.WgSymbolu["RD"];
                        }
                        HM.DokHandlowe.AddRow(rezerwacja);
                        transaction.CommitUI();
                    }
                    IRelacjeService relacjeService = (IRelacjeService)zamInfo.Item1.Session.GetService(typeof(IRelacjeService));

                    HandlerSet wybierzDokumenty = new HandlerSet
                    {
                        WybierzDokumentyCallback = p => p.DokumentWybrany = rezerwacja,
                        WybierzPozycjeCallback = (docelowy) =>
                        {
                            RelacjaPozycjiWorker relacjaPozycji = new RelacjaPozycjiWorker { Docelowy = docelowy };
                            foreach (var pozycja in docelowy.Pozycje)
                            {
                                relacjaPozycji.Pozycja = pozycja;
                                // From the offered positions, only those in this group's selected
                                // list (matched by ID) with a positive remainder are copied. This
                                // keeps positions of the same order that belong to the other
                                // warehouse out of this reservation.
                                relacjaPozycji.Kopiuj = relacjaPozycji.Pozostało.IsPlus && ZawieraPozycje(dict[zamInfo], pozycja);
                                if (relacjaPozycji.Kopiuj)
                                {
                                    relacjaPozycji.Ilość = relacjaPozycji.Pozostało;
                                }
                            }
                        },
                        WybierzDostawyCallback = (dw) =>
                        {
                        }
                    };


                    // The order is joined as the parent of the reservation that the callback
                    // selects.
                    relacjeService.DolaczPodrzednyIndywidualny(new[] { zamInfo.Item1 }, "Rezerwacja", null, wybierzDokumenty);            

                    // One transaction covers the whole delivery pass. Each reservation position
                    // reaches its order position through the "Zamówienie" relation.
                    using (ITransaction tran1 = rezerwacja.Session.Logout(true))
                    {
                        foreach (PozycjaDokHandlowego pozycja in rezerwacja.Pozycje) {
                            PozycjaDokHandlowego pozycjaZam = pozycja.Nadrzędne["Zamówienie"].Pozycja;
                            worker.Pozycja = pozycjaZam;
                            if (worker.PozycjaPWP != null)
                            {
                                pozycja.Dostawa = worker.PozycjaPWP;
                            }
                        }
                        tran1.CommitUI();
                    }
                    Doks.Dodaj(rezerwacja);
                
            }
            Doks.PrzepiszSesje(Pozycje[0].Session);
            return Doks;

        }
        
        /// <summary>
        /// Deletes the reservation positions linked to the given order positions. Does nothing for
        /// an empty list or when reservations are turned off. All deletions run in one transaction
        /// opened on the first position's session.
        /// </summary>
        public static void CofnijRezerwacje(List<PozycjaDokHandlowego> Pozycje) {
            if (Pozycje.Count == 0) {
                return;
            }
            CfgDachyConfigExtender Cfg = new CfgDachyConfigExtender();
            Cfg.Session = Pozycje[0].Session.Login.ConfigSession;
            if (!Cfg.UzywajRezerwacji)
            {
                return;
            }
            
            
            using (ITransaction transaction = Pozycje[0].Session.Logout(true))
            {
                PozycjaZamInfoWorker worker = new PozycjaZamInfoWorker();
                foreach (PozycjaDokHandlowego p in Pozycje)
                {
                    worker.Pozycja = p;
                    if (worker.PozycjaRezerwacja != null)
                    {
                        DokumentHandlowy del = worker.PozycjaRezerwacja.Dokument;
                        // The reservation document is put into W_buforze before its position is
                        // deleted.
                        if (del.Stan != StanDokumentuHandlowego.W_buforze)
                        {
                            del.Stan = StanDokumentuHandlowego.W_buforze;
                        }
                        worker.PozycjaRezerwacja.Delete();
                        // For example, with a reservation of two positions that are both selected,
                        // the first pass leaves one position, and the second leaves none and
                        // deletes the document.
                        if (del.Pozycje.Count == 0)
                        {
                            del.Delete();
                        }
                    }
                }
                transaction.CommitUI();
            }
        }

        /// <summary>
        /// Builds MM documents using this login's delivery switch. Returns a single document or the
        /// list.
        /// </summary>
        [Action("MM", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public object MM()
        {
            ListaDokumentow lista = TworzMM(Pozycje, nieUwzgledniajDostaw.TryGetValue(Cx.Session.Login, out _));
            if (lista != null && lista.Dokumenty.Count == 1)
            {
                return lista.Dokumenty[0];
            }
            return lista;
        }
        /// <summary>
        /// Sets each distinct order document of the selected positions to Zatwierdzony in one
        /// transaction. The Lista check changes a document shared by several positions only once.
        /// </summary>
        [Action("Zatwierdź", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public void Zatwierdz()
        {
            if (Pozycje.Length > 0)
            {
                using (ITransaction T = Pozycje[0].Session.Logout(true))
                {
                    List<DokumentHandlowy> Lista = new List<DokumentHandlowy>();
                    foreach (var P in Pozycje)
                        if (!Lista.Contains(P.Dokument))
                        {
                            P.Dokument.Stan = StanDokumentuHandlowego.Zatwierdzony;
                            Lista.Add(P.Dokument);
                        }
                    T.CommitUI();
                }
            }
        }


        /// <summary>
        /// Builds transfers for positions that have a MagazynFilia. Positions already on an MM
        /// contribute that document. The rest are grouped by (MagazynRozchodow, MagazynFilia),
        /// their reservations are withdrawn, and one MM per warehouse pair is created with
        /// positions and relation rows added directly. A delivery link is attached to the
        /// positions, and each MM is approved at the end.
        /// </summary>
        public static ListaDokumentow TworzMM(PozycjaDokHandlowego[] Pozycje, Boolean NieUwzgledniajDostawy)
        {
            // Both dictionaries are filled in the same branch, so they always have the same keys.
            // The first supplies the keys for the loop and the second supplies the positions.
            Dictionary<Tuple<Magazyn, Magazyn>, List<DokumentHandlowy>> ZamowieniaWgMagazynow = new Dictionary<Tuple<Magazyn, Magazyn>, List<DokumentHandlowy>>();
            Dictionary<Tuple<Magazyn, Magazyn>, List<PozycjaDokHandlowego>> PozycjeWgMagazynow = new Dictionary<Tuple<Magazyn, Magazyn>, List<PozycjaDokHandlowego>>();
            ListaDokumentow MMs = new ListaDokumentow();
            List<PozycjaDokHandlowego> PozycjeBezMM = new List<PozycjaDokHandlowego>();
            PozycjaZamInfoWorker worker = new PozycjaZamInfoWorker();
            foreach (PozycjaDokHandlowego p in Pozycje)
            {
                worker.Pozycja = p;
                // Positions without a branch warehouse are ignored.
                if (worker.MagazynFilia == null)
                    continue;
                if (worker.PozycjaMM != null)
                {
                    MMs.Dodaj(worker.MM);
                }
                else 
                {
                    PozycjeBezMM.Add(p);
                    // The key is the (source, destination) pair, so all positions that move
                    // between the same two warehouses share one MM.
                    Tuple<Magazyn, Magazyn> Mag = new Tuple<Magazyn, Magazyn>(worker.MagazynRozchodow, worker.MagazynFilia);
                    if (!ZamowieniaWgMagazynow.ContainsKey(Mag))
                    {
                        ZamowieniaWgMagazynow.Add(Mag, new List<DokumentHandlowy>());
                    }
                    if (!ZamowieniaWgMagazynow[Mag].Contains(p.Dokument))
                    {
                        ZamowieniaWgMagazynow[Mag].Add(p.Dokument);
                    }


                    if (!PozycjeWgMagazynow.ContainsKey(Mag))
                    {
                        PozycjeWgMagazynow.Add(Mag, new List<PozycjaDokHandlowego>());
                    }
                    if (!PozycjeWgMagazynow[Mag].Contains(p))
                    {
                        PozycjeWgMagazynow[Mag].Add(p);
                    }
                }
            }
            CofnijRezerwacje(PozycjeBezMM);


            foreach (Tuple<Magazyn, Magazyn> MagazynyZDo in ZamowieniaWgMagazynow.Keys)
            {
                DokumentHandlowy dokMM = new DokumentHandlowy();
                HandelModule HM = Soneta.Handel.HandelModule.GetInstance(MagazynyZDo.Item1.Session);
                using (ITransaction transaction = MagazynyZDo.Item1.Session.Logout(true))
                {
                    dokMM.Definicja = HM.DefDokHandlowych.WgSymbolu["MM"];
                    // The source warehouse is set before AddRow, and the destination warehouse
                    // after it.
                    dokMM.Magazyn = MagazynyZDo.Item1;
                    HM.DokHandlowe.AddRow(dokMM);
                    dokMM.MagazynDo = MagazynyZDo.Item2;
                    transaction.CommitUI();
                }
                // The relation definition is fetched by a fixed key and is shared by every copying
                // relation of this MM.
                DefRelacjiHandlowej Relacja = HM.DefRelHandlowych[137];
                var dict = new Dictionary<DokumentHandlowy, RelacjaHandlowa>();
                foreach (var item in PozycjeWgMagazynow[MagazynyZDo])
                {
                    PozycjaDokHandlowego p = new PozycjaDokHandlowego(dokMM);
                    using (ITransaction transaction = dokMM.Session.Logout(true))
                    {
                        HM.PozycjeDokHan.AddRow(p);
                        p.Towar = item.Towar;
                        // Only goods and quantity are copied, unlike the WZ builder, which also
                        // copies WartoscCy.
                        p.Ilosc = item.Ilosc;
                        if (!dict.ContainsKey(item.Dokument))
                        {
                            RelacjaHandlowa r = new RelacjaHandlowa.Kopiowania(Relacja, item.Dokument, dokMM);
                            HM.RelacjeHandlowe.AddRow(r);
                            dict.Add(item.Dokument, r);
                        }
                        PozycjaRelacjiHandlowej rel = new PozycjaRelacjiHandlowej(dict[item.Dokument], item, p, false);
                        HM.PozRelHandlowej.AddRow(rel);

                        transaction.CommitUI();
                    }
                    worker.Pozycja = item;
                    // Only PozycjaPWP is used here, and only when the switch is not set for the
                    // caller.
                    if (worker.PozycjaPWP != null && !NieUwzgledniajDostawy)
                    {
                        // Any exception while linking is caught and discarded, so the MM position
                        // remains without a Dostawa.
                        try
                        {
                            using (ITransaction transaction = item.Session.Logout(true))
                            {
                                p.Dostawa = worker.PozycjaPWP;
                                transaction.CommitUI();
                            }
                            
                        }
                        catch (Exception) { }
                    }
                }
                // The MM is approved only after all of its positions are added, including those
                // whose delivery link failed.
                using (ITransaction transaction = dokMM.Session.Logout(true))
                {
                    dokMM.Stan = StanDokumentuHandlowego.Zatwierdzony;
                    transaction.CommitUI();
                }
                MMs.Dodaj(dokMM);
            }

            // Pozycje[0] is read without a check, so an empty input is not expected here.
            MMs.PrzepiszSesje(Pozycje[0].Session);
            return MMs;
        }

        /// <summary>
        /// Sets the Archiwalna feature on every selected position in a separate session. The
        /// positions are reloaded there by ID, and the changes are committed and then saved.
        /// </summary>
        [Action("Archiwum", Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public void Archiwum()
        {
            if (Pozycje.Length > 0)
            {
                using (Session db = Pozycje[0].Session.Login.CreateSession(false, false))
                {
                    using (ITransaction T = db.Logout(true))
                    {
                        
                        foreach (var P in Pozycje)
                        {
                            HandelModule HM = Soneta.Handel.HandelModule.GetInstance(db);
                            
                            PozycjaDokHandlowego p = HM.PozycjeDokHan[P.ID];
                            p.Features["Archiwalna"] = true;
                        }
                        T.CommitUI();
                    }
                    // Saving persists the feature changes made in the separate session.
                    db.Save();
                }
            }
        }
        /// <summary>
        /// Sets the per-login switch for the current context login. AddOrUpdate stores a null
        /// value, and only the presence of the key is checked. This class has no action that
        /// removes the entry.
        /// </summary>
        [Action("WylaczDostawy", Mode = ActionMode.SingleSession)]
        public void WylaczDostawy()
        {
            nieUwzgledniajDostaw.AddOrUpdate(Cx.Session.Login, null);
        }
    }
}
