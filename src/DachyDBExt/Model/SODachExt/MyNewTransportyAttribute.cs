/*
 * Supplies a default new-row command for Zadanie. Before a row is created, it places the task
 * definition named by symbol and the kind SzablonRealizacjiZadania into the context.
 */
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Core;
using Soneta.Handel;
using Soneta.CRM;
using Soneta.Types;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Towary;
using DachyDBExt;
using Soneta.Magazyny;
using EnovaDocumentLib;
using Soneta.Zadania;
using Soneta.Handel.Dostawy;


namespace DachyExt
{
    public class MyNewTransportyAttribute : NewRowAttribute
    {

        private string symbol;
        public MyNewTransportyAttribute(string nazwa, string symbol)
            : base(nazwa, typeof(Zadanie))
        {
            this.symbol = symbol;
            Default = true;
        }

        public override void InitContext(Context context)
        {
            base.InitContext(context);
            context.Set(ZadaniaModule.GetInstance(context.Session).DefZadan.WgSymbolu[symbol]);
            context.Set(RodzajZadania.SzablonRealizacjiZadania);
        }
    }

}
