/*
 * Lists documents of the ROZ definition, filtered by contractor and by the buffer flag. It offers
 * one default new-row entry that creates a document with its definition and warehouse already set.
 * RozliczeniaParms holds the filters in the context. MyNewRozliczenieAttribute puts the defaults
 * into the context before the new document is created.
 */
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Handel.Config;
using Soneta.Magazyny;
using System;

namespace DachyExt
{
    public class RozliczeniaViewInfo : ViewInfo
    {
        public static string ROZ_DEF = "ROZ";

        public class RozliczeniaParms : ContextBase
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

            public RozliczeniaParms(Context context) : base(context)
            {
            }
        }

        public RozliczeniaViewInfo()
        {
            ResourceName = "Rozliczenia";
            this.InitContext += new ContextEventHandler(RozliczeniaViewInfo_InitContext);
            this.CreateView += new CreateViewEventHandler(RozliczeniaViewInfo_CreateView);
        }

        private void RozliczeniaViewInfo_InitContext(object sender, ContextEventArgs args)
        {
            // An existing params object is kept, so the filters are not reset when the view is
            // rebuilt.
            args.Context.TryAdd<RozliczeniaParms>(() => new RozliczeniaParms(args.Context));
        }

        private void RozliczeniaViewInfo_CreateView(object sender, CreateViewEventArgs args)
        {
            if (!args.Context.Get(out RozliczeniaParms pars))
                return;
            args.View = ViewCreate(pars);
        }


        protected Soneta.Business.View ViewCreate(RozliczeniaParms pars)
        {
            View view = HandelModule.GetInstance(pars.Session).DokHandlowe.WgDefinicja[HandelModule.GetInstance(pars).DefDokHandlowych.WgSymbolu[ROZ_DEF]].CreateView();
            if (pars.Kontrahent != null)
                view.Condition &= new FieldCondition.Equal("Kontrahent", pars.Kontrahent);
            if (pars.Stan != RozliczeniaParms.StanZlecen.Wszystkie)
                view.Condition &= new FieldCondition.Equal("Bufor", pars.Stan == RozliczeniaParms.StanZlecen.Nierozliczone);
            // The only new-row entry is the ROZ attribute, so new rows from this list always start
            // from the ROZ definition.
            view.NewRows = new NewRowAttribute[]
            {
                new MyNewRozliczenieAttribute("Rozliczenie", ROZ_DEF)
            };

            return view;
        }
    }

    public class MyNewRozliczenieAttribute : NewRowAttribute
    {

        private string symbol;

        public MyNewRozliczenieAttribute(string nazwa, string symbol) : base(nazwa, typeof(DokumentHandlowy))
        {
            this.symbol = symbol;
            // Marks this entry as the default way to add a row.
            this.Default = true;
        }

        public override void InitContext(Context context)
        {
            base.InitContext(context);
            // Puts the definition for the stored symbol into the context, so the new document
            // starts with it.
            context.Set(HandelModule.GetInstance(context.Session).DefDokHandlowych.WgSymbolu[symbol]);
            if (symbol == "ROZ")
            {
                try
                {
                    // For ROZ, the MP warehouse is used. If the lookup throws, no warehouse is
                    // set.
                    context.Set(MagazynyModule.GetInstance(context.Session).Magazyny.WgSymbol["MP"]);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // For any other symbol, the standard warehouse from the trade settings is used.
                UstawieniaHandloweWorker uhw = new(context.Session);
                context.Set(uhw.StandardowyMagazyn);
            }
        }
    }

}
