/*
 * Lists documents of the ZP_DEF definition, which is ZLECP, the same symbol the order generator
 * uses. The list can be filtered by contractor. ZleceniaParms holds the filters in the context,
 * and each of its setters calls OnChanged to signal the change.
 */
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;

namespace DachyExt
{
    public class PanelProdukcja : ViewInfo
    {
        /// <summary>
        /// This field is read each time the view is built, so assigning a new symbol changes which
        /// definition the panel lists.
        /// </summary>
        public static string ZP_DEF = "ZLECP";

        public class ZleceniaParms : ContextBase
        {

            public enum StanZlecen { Nierozliczone, Rozliczone, Wszystkie };

            private Kontrahent knt;
            private StanZlecen stan;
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
            public StanZlecen Stan
            {
                get
                {
                    return stan;
                }
                set
                {
                    stan = value;
                    OnChanged();
                }
            }

            public ZleceniaParms(Context context) : base(context)
            {
            }
        }

        public PanelProdukcja()
        {
            ResourceName = "PanelProdukcja";
            this.InitContext += new ContextEventHandler(PanelProdukcja_InitContext);
            this.CreateView += new CreateViewEventHandler(PanelProdukcja_CreateView);
        }

        private void PanelProdukcja_InitContext(object sender, ContextEventArgs args)
        {
            // TryAdd reuses existing params, so the filters are kept across view rebuilds.
            args.Context.TryAdd<ZleceniaParms>(() => new ZleceniaParms(args.Context));
        }

        private void PanelProdukcja_CreateView(object sender, CreateViewEventArgs args)
        {
            if (!args.Context.Get(out ZleceniaParms pars))
                return;
            args.View = ViewCreate(pars);
        }


        protected Soneta.Business.View ViewCreate(ZleceniaParms pars)
        {
            // Looks up the definition by symbol and opens a view over the documents indexed by
            // that definition.
            View view = HandelModule.GetInstance(pars.Session).DokHandlowe.WgDefinicja[HandelModule.GetInstance(pars).DefDokHandlowych.WgSymbolu[ZP_DEF]].CreateView();
            if (pars.Kontrahent != null)
                view.Condition &= new FieldCondition.Equal("Kontrahent", pars.Kontrahent);

            return view;
        }
    }
}
