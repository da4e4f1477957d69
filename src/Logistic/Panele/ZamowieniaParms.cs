/*
 * Holds the filters for order lists in the context. These are status, stock state, contractor,
 * period, approving operator, barcodes, a DD document and branch. Each setter stores the value and
 * calls OnChanged to signal the change. The constructor fills the operator and branch defaults
 * from the login and the trade settings, and the GetList methods supply the choices for the DD and
 * branch fields.
 */
using System;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Handel.Config;
using Soneta.Magazyny;
using Soneta.Types;

namespace DachyExt
{
    public class ZamowieniaParms : ContextBase
    {
        public enum StanMagazynuWybor { Wszystkie, NaStanie, Brak, Czesciowo };
        public enum StatusZamowienia { Aktywne, Archiwalne, Wszystkie };
        private StanMagazynuWybor stanMag = StanMagazynuWybor.Wszystkie;
        private Kontrahent knt;
        private Operator zatwierdzajacy;
        private ZamowieniaParms.StatusZamowienia status = ZamowieniaParms.StatusZamowienia.Aktywne;
        /// <summary>
        /// By default the period is the year that contains today's date.
        /// </summary>
        private FromTo okres = FromTo.Year(Date.Today);
        private string kody = "";
        private DokumentHandlowy dd = null;
        private string filia = "";

        public ZamowieniaParms(Context context) : base(context)
        {
            // The approving operator defaults to the logged-in operator.
            zatwierdzajacy = context.Login.Operator;
            UstawieniaHandloweWorker uhw = new(context.Session);
            
            // The branch takes the standard warehouse symbol when it starts with "F". Otherwise
            // the filia field is still empty at this point, so the else branch always sets "F01".
            if (uhw.StandardowyMagazyn.Symbol.StartsWith("F"))
            {
                filia = uhw.StandardowyMagazyn.Symbol;
            }
            else if (filia == "")
            {
                filia = "F01";
            }
        }
        public StatusZamowienia Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
                OnChanged();
            }
        }

        public Kontrahent Kontrahent
        {
            get
            {
                return knt;
            }
            set
            {
                knt = value;
                OnChanged();
            }
        }
        
        public FromTo Okres
        {
            get
            {
                return okres;
            }
            set
            {
                okres = value;
                OnChanged();
            }
        }

        public Operator Zatwierdzajacy
        {
            get
            {
                return zatwierdzajacy;
            }
            set
            {
                zatwierdzajacy = value;
                OnChanged();
            }
        }

        public string KodyKreskowe
        {
            get
            {
                return kody;
            }
            set
            {
                kody = value;
                OnChanged();
            }
        }

        public DokumentHandlowy DD
        {
            get
            {
                return dd;
            }
            set
            {
                dd = value;
                OnChanged();
            }
        }


        public object GetListDD()
        {
            HandelModule hm = HandelModule.GetInstance(Context.Session);
            
            // Returns a view of all documents with the DD definition as the choices for DD.
            return hm.DokHandlowe.WgDefinicja[hm.DefDokHandlowych.WgSymbolu["DD"]].CreateView();
        }

        public string Filia
        {
            get
            {
                return filia;
            }
            set
            {
                filia = value;
                OnChanged();
            }
        }

        public object GetListFilia()
        {
            // The branch choices are a fixed list of five symbols, whatever warehouses exist.
            return new string[] { "F01", "F02", "F03", "F04", "F05" };
        }


        public StanMagazynuWybor StanMagazynu
        {
            get
            {
                return stanMag;
            }
            set
            {
                stanMag = value;
                OnChanged();
            }
        }
    }
}
