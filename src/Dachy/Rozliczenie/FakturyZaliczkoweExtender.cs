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
        public List<DokumentHandlowy> Dokumenty { get { return FunkcjaDodajFaktureZaliczkowa.GetNierozliczoneZaliczki(Faktura); } }
        public DokumentHandlowy[] DokumentyZaznaczone { get; set; }

        [Context]
        DokumentHandlowy Faktura {get;set;}

        public DokumentHandlowy[] doks = new DokumentHandlowy[] { };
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
            IRelacjeService prs = (IRelacjeService)this.FV.Session.GetService(typeof(IRelacjeService));
            foreach (var zaliczka in Parms.Dokumenty)
            {
                HandlerSet callback = new HandlerSet()
                {
                    WybierzDokumentyCallback = p => p.DokumentyWybrane = new DokumentHandlowy[] { zaliczka },
                    WybierzDokumentyZaliczkoweCallback = delegate (DokumentDocelowy docelowy)
                    {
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

                var dk = prs.DolaczNadrzedny(new DokumentHandlowy[] { FV }, "Faktura zaliczkowa", null, callback);
            }
            FormActionResult fa = new FormActionResult()
            {
                PageName = "DokumentHandlowy.DokumentRelacjeZaliczek.pageform.xml",
            };
            return fa;
        }


        public static bool IsVisibleFunkcja(DokumentHandlowy dokument)
        {
            return dokument.Bufor && dokument.Definicja.Kategoria == KategoriaHandlowa.Sprzedaż && GetNierozliczoneZaliczki(dokument).Count > 0;
        }

        public static List<DokumentHandlowy> GetNierozliczoneZaliczki(DokumentHandlowy dok)
        {
            List<DokumentHandlowy> wynik = new List<DokumentHandlowy>();
            if (dok.Kontrahent != null)
            {
                HandelModule mod = HandelModule.GetInstance(dok.Session);

                foreach (var item in mod.DokHandlowe.WgKontrahent[dok.Kontrahent])
                {
                    if (item.Definicja.Symbol.Contains("ZAL"))
                    {
                        decimal powiaz = item.BruttoCy.Value;
                        bool ja = false;
                        foreach (RelacjaHandlowa item2 in item.PodrzedneRelacje)
                        {
                            if (item2.Typ == TypRelacjiHandlowej.Rozliczenia)
                            {
                                powiaz -= item2.Wartosc.Value;
                            }
                            if(item2.Podrzedny == dok)
                            {ja=true;}
                        }
                        
                        if (powiaz != 0 && !ja)
                        {
                            wynik.Add(item);
                        }
                    }
                }
            }
            return wynik;
        }
    }
}
