/*
 * Lists coil purchase positions and opens each one as a KartaKregu card. InitContext places a
 * KarrtyKregowParams object in the context. CreateView reads the filters from it and builds the
 * view. The OpenData action swaps the focused position for a KartaKregu, so the form edits the
 * card and not the raw position.
 */
using System;
using Soneta.Business;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;

namespace DachyExt
{
    public class KartyKreguView : ViewInfo, INewBarCode
    {
        public KartyKreguView()
        {
            ResourceName = "KartyKreguView";
            this.InitContext += new ContextEventHandler(KartyKreguView_InitContext);
            this.CreateView += new CreateViewEventHandler(KartyKreguView_CreateView);
            this.Action += KartyKreguView_Action;
        }

        private void KartyKreguView_Action(object sender, ActionEventArgs e)
        {
            if (e.Action == ActionEventArgs.Actions.OpenData)
            {
                // Wraps the focused position in a KartaKregu. That constructor may move the card
                // to the position that created the batch.
                e.FocusedData = new KartaKregu((PozycjaDokHandlowego)e.FocusedData);
            }
        }

        private void KartyKreguView_InitContext(object sender, ContextEventArgs args)
        {
            // TryAdd keeps any params object already in the context, so the chosen filters survive
            // when the view is rebuilt.
            args.Context.TryAdd<KarrtyKregowParams>(() => new KarrtyKregowParams(args.Context));
        }

        private void KartyKreguView_CreateView(object sender, CreateViewEventArgs args)
        {
            // No view is created if the params are missing.
            if (!args.Context.Get(out KarrtyKregowParams pars))
                return;
            args.View = ViewCreate(pars);
        }


        protected Soneta.Business.View ViewCreate(KarrtyKregowParams pars)
        {
            HandelModule hm = HandelModule.GetInstance(pars.Session);

            // Only incoming purchase positions on PZ 2 or BO documents are listed.
            RowCondition rc = new FieldCondition.Equal("KierunekMagazynu", KierunekPartii.Przychód)
                & new FieldCondition.Equal("Dokument.TypPartii", TypPartii.Kupna);

            if (pars.Dostawca != null)
            {
                rc &= new FieldCondition.Equal("Dokument.Kontrahent", pars.Dostawca);
            }
            
            rc &= new RowCondition.Or(new FieldCondition.Equal("Dokument.Definicja", hm.DefDokHandlowych.WgSymbolu["PZ 2"]),
                new FieldCondition.Equal("Dokument.Definicja", hm.DefDokHandlowych.WgSymbolu["BO"]));

            if (pars.Stan != KarrtyKregowParams.StanKregu.Wszystkie)
            {
                // This filters on the Stan of the KartaKregu worker. NaStanie requires a positive
                // stock quantity, and the other non-Wszystkie choice requires a zero or negative
                // one.
                rc &= new FieldCondition.Equal("Workers.KartaKregu.KartaKregu.Stan.IsPlus", pars.Stan == KarrtyKregowParams.StanKregu.NaStanie);
            }

            // The warehouse filter applies only together with NaStanie, since a card with no
            // resource has no warehouse.
            if (pars.Stan == KarrtyKregowParams.StanKregu.NaStanie && pars.Magazyn != null)
            {
                rc &= new FieldCondition.Equal("Workers.KartaKregu.KartaKregu.Magazyn", pars.Magazyn);
            }
            
            View view;
            if (pars.Kartoteka != null)
            {
                // When a product is chosen, the WgTowar index is used and no product code filter
                // is applied.
                view = hm.PozycjeDokHan.WgTowar[pars.Kartoteka][rc].CreateView();
            }
            else
            {
                // Without a product, the list is limited to goods whose code starts with "KR." or
                // "TA.".
                rc &= new FieldCondition.Equal("Towar.Typ", TypTowaru.Towar)
                    & (new FieldCondition.Like("Towar.Kod", "KR.%")
                    | new FieldCondition.Like("Towar.Kod", "TA.%"));
                view = hm.PozycjeDokHan.WgDokument[rc].CreateView();
            }

            // The condition, including the code filter added in the else branch, is also set on
            // the view itself.
            view.Condition &= rc;

            return view;
        }

        public object Enter(Context cx, string code, double quantity)
        {
            return null;
        }
    }
}
