/*
 * Supplies a default new-row command for trade documents. Before a row is created, it places the
 * document definition given by symbol and the warehouse with symbol MWG into the context.
 */
using Soneta.Handel;
using Soneta.Business.App;
using Soneta.Business;
using Soneta.Core;
using Soneta.Types;
using Soneta.CRM;
using Soneta.Zadania;
using EnovaDocumentLib;
using Soneta.Towary;
using Soneta.Magazyny;

namespace DachyExt
{
    public class MyNewDDAttribute : NewRowAttribute
    {

        private string symbol;
        public MyNewDDAttribute(string nazwa, string symbol)
            : base(nazwa, typeof(DokumentHandlowy))
        {
            this.symbol = symbol;
            Default = true;
        }

        public override void InitContext(Context context)
        {
            base.InitContext(context);
            context.Set(HandelModule.GetInstance(context.Session).DefDokHandlowych.WgSymbolu[symbol]);
            context.Set(MagazynyModule.GetInstance(context.Session).Magazyny.WgSymbol["MWG"]);
        }
    }
}
