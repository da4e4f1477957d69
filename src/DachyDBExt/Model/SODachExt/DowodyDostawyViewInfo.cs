/*
 * Builds a filterable list of trade documents of a single definition. On context initialisation
 * DowodyDostawyViewInfo adds a DDParms object, unless one is already present. When the view is
 * created it reads DDParms back and turns each filled-in field into a condition on the list. Every
 * DDParms setter calls OnChanged, so a change to contractor, status or period signals that the
 * view can be rebuilt with the new filters.
 */
using Soneta.Business;
using Soneta.Handel;
using Soneta.Types;

namespace DachyExt
{
    /// <summary>
    /// Filter parameters for the list. The defaults are status Aktywne, the current month as the
    /// period, and no contractor.
    /// </summary>
    public class DDParms : ContextBase
    {
        ZamowieniaParms.StatusZamowienia status = ZamowieniaParms.StatusZamowienia.Aktywne;
        Soneta.CRM.Kontrahent knt;
        FromTo okres = FromTo.Month(Date.Today);
        public DDParms(Context context) : base(context) { }

        public Soneta.CRM.Kontrahent Kontrahent { get { return knt; } set { knt = value; OnChanged(); } }

        public ZamowieniaParms.StatusZamowienia Status
        {
            get { return status; }
            set { status = value; OnChanged(); }
        }
        public FromTo Okres { get { return okres; } set { okres = value; OnChanged(); } }

    }


    public class DowodyDostawyViewInfo : ViewInfo
    {
        public static string DD_DEF = "DD";

        public DowodyDostawyViewInfo()
        {
            this.ResourceName = "DowodyDostawy";
            this.InitContext += new ContextEventHandler(DowodyDostawyViewInfo_InitContext);
            this.CreateView += new CreateViewEventHandler(DowodyDostawyViewInfo_CreateView);
            
        }
        void DowodyDostawyViewInfo_InitContext(object sender, ContextEventArgs args)
        {
            args.Context.TryAdd(() => new DDParms(args.Context));
        }
        void DowodyDostawyViewInfo_CreateView(object sender, CreateViewEventArgs args)
        {
            DDParms Param;
            // If there is no DDParms in the context, args.View is left unset and no view is
            // produced.
            if (!args.Context.Get(out Param)) return;
            args.View = ViewCreate(Param);
        }
        protected View ViewCreate(DDParms pars)
        {



            View v = HandelModule.GetInstance(pars.Session).DokHandlowe.WgDefinicja[
              HandelModule.GetInstance(pars).DefDokHandlowych.WgSymbolu[DD_DEF]].CreateView();
            if (pars.Kontrahent != null)
            {
                v.Condition &= new FieldCondition.Equal("Kontrahent", pars.Kontrahent);
            }
            // Any status other than Wszystkie filters on the Archiwalna feature. Archiwalne keeps
            // archived documents, and every other value keeps non-archived ones.
            if (pars.Status != ZamowieniaParms.StatusZamowienia.Wszystkie)
            {
                v.Condition &= new FieldCondition.Equal("Features.Archiwalna" , (pars.Status == ZamowieniaParms.StatusZamowienia.Archiwalne));
            }
            // An empty or all-time period adds no date condition, so every date is listed.
            if (pars.Okres != FromTo.Empty && pars.Okres != FromTo.All)
            {

                v.Condition &= new FieldCondition.Contain("Data", pars.Okres);
            }
            // The only new-row command creates a document with the same definition symbol that the
            // list shows.
            v.NewRows = new NewRowAttribute[1] { new MyNewDDAttribute("Rozliczenie", DD_DEF) };
            return v;
        }

    }
}
