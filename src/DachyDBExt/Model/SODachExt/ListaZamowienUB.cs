/*
 * Lists orders of one definition, filtered by the ZamowieniaParms in the context. The constructor
 * wires up context initialisation, which adds ZamowieniaParms when absent, and view creation,
 * which builds the list from those parameters. ViewCreate picks the definition according to the
 * default warehouse. It then combines contractor, series, approver, archive status, stock state
 * and a list of barcodes into the view condition. Finally it attaches a new-row command for the
 * same definition.
 */
using System;
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Zadania;
using Soneta.Types;
using Soneta.Core;
using Soneta.Handel;
using Soneta.CRM;
using Soneta.Towary;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Magazyny;
using EnovaDocumentLib;
using Soneta.Handel.Dostawy;

namespace DachyExt
{
    public class ListaZamowienUB : ViewInfo
    {

        public ListaZamowienUB()
        {
            this.ResourceName = "ListaZamowienUB";
            this.InitContext += new ContextEventHandler(ListaZamowienUB_InitContext);
            this.CreateView += new CreateViewEventHandler(ListaZamowienUB_CreateView);
            this.Action += ListaZamowienUB_Action;
        }

        private void ListaZamowienUB_Action(object sender, ActionEventArgs e)
        {
        }

        void ListaZamowienUB_InitContext(object sender, ContextEventArgs args)
        {
            args.Context.TryAdd(() => new ZamowieniaParms(args.Context));
        }

        void ListaZamowienUB_CreateView(object sender, CreateViewEventArgs args)
        {
            ZamowieniaParms Param;
            if (!args.Context.Get(out Param)) return;
            args.View = ViewCreate(Param);

        }
        protected Soneta.Business.View ViewCreate(ZamowieniaParms pars)
        {

            string symbol = "ZO";
            Soneta.Handel.Config.UstawieniaHandloweWorker ust = new Soneta.Handel.Config.UstawieniaHandloweWorker(pars.Session);
            // A default warehouse whose symbol starts with F switches the list from ZO to ZF.
            if (ust.StandardowyMagazyn.Symbol.StartsWith("F"))
            { symbol = "ZF"; }
            DefDokHandlowego def = HandelModule.GetInstance(pars.Session).DefDokHandlowych.WgSymbolu[symbol];


            RowCondition con = new FieldCondition.Equal("Definicja", def);
            if (pars.Kontrahent != null)
            {
                con &= new FieldCondition.Equal("Kontrahent", pars.Kontrahent);
            }
            // The series filter compares Seria with Filia. It is skipped for ZF and whenever Filia
            // is empty.
            if (symbol != "ZF" && pars.Filia != "")
            {
                con &= new FieldCondition.Equal("Seria", pars.Filia);
            }
            if (pars.Zatwierdzajacy != null)
            {
                con &= new FieldCondition.Equal("Features.Zatwierdzajacy", pars.Zatwierdzajacy);
            }

            // Rows come from the date index for Okres, narrowed by the condition built so far.
            View v = HandelModule.GetInstance(pars.Session).DokHandlowe.WgDaty[new FieldCondition.Contain("Data", pars.Okres)][con].CreateView();
            v.Condition &= con;
            // Archive status joins con after the first AND and reaches the view through the second
            // one. Wszystkie adds nothing, Archiwalne keeps archived orders, and any other value
            // keeps non-archived ones.
            if (pars.Status != ZamowieniaParms.StatusZamowienia.Wszystkie)
            {
                con &= new FieldCondition.Equal("Features.Archiwalna", (pars.Status == ZamowieniaParms.StatusZamowienia.Archiwalne));
            }
            v.Condition &= con;
            if (pars.StanMagazynu != ZamowieniaParms.StanMagazynuWybor.Wszystkie)
            {
                v.Condition &= new FieldCondition.Equal ("Workers.ZamDachInfo.JestNaStanie", pars.StanMagazynu);

            }
            if (pars.KodyKreskowe != "")
            {
                // Podział na tablicę fragmentów zwróconych w string
                List<RowCondition> listaCon = new List<RowCondition>();
                // Codes are separated by semicolons. A fragment counts only when it is exactly 11
                // characters long and its last six characters parse to a nonzero number. Example:
                // ZO000000123 matches order ID 123 itself, while a DD, ZL or WZ prefix matches ID
                // 123 on the related document in ZamDachInfo. Fragments with any other prefix are
                // dropped.
                String[] fragments = pars.KodyKreskowe.Split(new char[] { ';' });
                foreach (String fragment in fragments)
                {
                    if (fragment.Length != 11)
                        continue;

                    int id;
                    if (!int.TryParse(fragment.Substring(5, 6), out id))
                        continue;
                    if (id != 0)
                    {
                        if (fragment.StartsWith("ZO"))
                            listaCon.Add(new Soneta.Business.FieldCondition.Equal("ID", id));
                        else if (fragment.StartsWith("DD"))
                            listaCon.Add(new Soneta.Business.FieldCondition.Equal("Workers.ZamDachInfo.DD.ID", id));
                        else if (fragment.StartsWith("ZL"))
                            listaCon.Add(new Soneta.Business.FieldCondition.Equal("Workers.ZamDachInfo.Zlecenie.ID", id));
                        else if (fragment.StartsWith("WZ"))
                            listaCon.Add(new Soneta.Business.FieldCondition.Equal("Workers.ZamDachInfo.WZ.ID", id));
                    }
                }
                // Valid codes are ORed together, and the whole group is ANDed to the view. With no
                // valid code, no barcode filter is added.
                if(listaCon.Count != 0)
                    v.Condition &= new RowCondition.Or(listaCon.ToArray());
            }

            v.NewRows = new NewRowAttribute[1] { new MyNewRozliczenieAttribute("Zamówienie", symbol) };

            return v;
        }

        void View_Action1(object sender, ActionEventArgs args)
        {
            args.FocusedData = (PozycjaDokHandlowego)sender;
        }

    }
}
