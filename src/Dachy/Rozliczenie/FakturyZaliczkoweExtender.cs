/*
 * Lets a user attach a customer's unsettled advance invoices to a buffered sales document.
 * GetNierozliczoneZaliczki finds candidates by definition symbol and remaining value.
 * IsVisibleFunkcja uses that list to decide whether to show the action, and FakturyZaliczkoweParms
 * exposes the same list. Funkcja links each listed advance as a superior document through the
 * relations service, then opens the advance-relations page.
 */
using System;
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Magazyny;
using System.Linq;
using Soneta.Kadry;
using System.Data;
using Soneta.Towary;
using Soneta.Handel.DaneHandlowe;
using Soneta.Handel.Zaliczki;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Handel.RelacjeHandloweWorker;
using Soneta.Business.UI;
using Soneta.Handel.RelacjeDokumentow;

namespace DachyExt
{
    public class FakturyZaliczkoweParms : ContextBase
    {
        /// <summary>
        /// The list is recomputed on every read from the invoice taken from context.
        /// </summary>
        public List<DokumentHandlowy> Dokumenty { get { return FunkcjaDodajFaktureZaliczkowa.GetNierozliczoneZaliczki(Faktura); } }
        public DokumentHandlowy[] DokumentyZaznaczone { get; set; }

        [Context]
        DokumentHandlowy Faktura {get;set;}

        public DokumentHandlowy[] doks = new DokumentHandlowy[] { };
        /// <summary>
        /// The invoice is taken from the context only when the context holds a DokumentHandlowy;
        /// otherwise Faktura is left unset.
        /// </summary>
        public FakturyZaliczkoweParms(Context context) : base(context)
        {
            if (context.Contains(typeof(DokumentHandlowy)))
                Faktura = (DokumentHandlowy)context[typeof(DokumentHandlowy)];

        }
    }

    public class FunkcjaDodajFaktureZaliczkowa
    {
        [Context]
        public DokumentHandlowy FV { get; set; }
        [Context]
        public FakturyZaliczkoweParms Parms { get; set; }

        [Action("Dodaj Fakturę ZALICZKOWĄ", Mode = ActionMode.SingleSession | ActionMode.SingleRow, Target = ActionTarget.ToolbarWithText)]
        public FormActionResult Funkcja()
        {
            IRelacjeService service = (IRelacjeService)this.FV.Session.GetService(typeof(IRelacjeService));
            // Makes one DolaczNadrzedny call per advance; the callback captures the current
            // advance, so the document-selection step picks exactly that one.
            foreach (var zaliczka in Parms.Dokumenty)
            {
                HandlerSet callback = new HandlerSet()
                {
                    WybierzDokumentyCallback = p => p.DokumentyWybrane = new DokumentHandlowy[] { zaliczka },
                    WybierzDokumentyZaliczkoweCallback = delegate (DokumentDocelowy docelowy)
                    {
                        // For each advance document of the target, the worker is pointed at it and
                        // marked as chosen unless it is a correction.
                        var w = new DokumentHandlowyRealizacjaZaliczkiWorker()
                        {
                            Docelowy = docelowy,
                        };
                        foreach (DokumentHandlowy zaliczkowy in docelowy.DokumentyZaliczkowe.Cast<DokumentHandlowy>())
                        {
                            w.Dokument = zaliczkowy;
                            w.Wybrany = !zaliczkowy.Korekta;
                        }
                    },
                };

                service.DolaczNadrzedny(new DokumentHandlowy[] { FV }, "Faktura zaliczkowa", null, callback);
            }
            // After all links are made, the form switches to the document's advance-relations
            // page.
            return new FormActionResult()
            {
                PageName = "DokumentHandlowy.DokumentRelacjeZaliczek.pageform.xml",
            };
        }


        /// <summary>
        /// The action is shown only for buffered sales documents that have at least one unsettled
        /// advance.
        /// </summary>
        public static bool IsVisibleFunkcja(DokumentHandlowy dokument)
        {
            return dokument.Bufor && dokument.Definicja.Kategoria == KategoriaHandlowa.Sprzedaż && GetNierozliczoneZaliczki(dokument).Count > 0;
        }

        /// <summary>
        /// Returns an empty list when the document has no customer. Among the customer's documents,
        /// those whose definition symbol contains "ZAL" count as advances. The amount still to
        /// settle is the gross amount minus the values of the advance's settlement relations.
        /// </summary>
        public static List<DokumentHandlowy> GetNierozliczoneZaliczki(DokumentHandlowy dok)
        {
            List<DokumentHandlowy> wynik = new List<DokumentHandlowy>();
            if (dok.Kontrahent != null)
            {
                HandelModule mod = HandelModule.GetInstance(dok.Session);

                foreach (var zaliczka in mod.DokHandlowe.WgKontrahent[dok.Kontrahent])
                {
                    if (zaliczka.Definicja.Symbol.Contains("ZAL"))
                    {
                        decimal doRozliczenia = zaliczka.BruttoCy.Value;
                        bool dolaczonaDoDok = false;
                        foreach (RelacjaHandlowa relacja in zaliczka.PodrzedneRelacje)
                        {
                            if (relacja.Typ == TypRelacjiHandlowej.Rozliczenia)
                            {
                                doRozliczenia -= relacja.Wartosc.Value;
                            }
                            if(relacja.Podrzedny == dok)
                            {dolaczonaDoDok=true;}
                        }
                        
                        // Example: a gross of 1000 with settlements of 400 and 600 leaves 0 and is
                        // skipped. With one settlement of 300 it leaves 700 and is listed, unless
                        // the advance is already related to this document.
                        if (doRozliczenia != 0 && !dolaczonaDoDok)
                        {
                            wynik.Add(zaliczka);
                        }
                    }
                }
            }
            return wynik;
        }
    }
}
