/*
 * When a trade relation is created, a purchase child document with an empty series takes the
 * parent's warehouse symbol if that symbol starts with "F".
 */
using Soneta.Handel;
using System;
using static Soneta.Handel.HandelModule;


namespace DachyExt
{
    class TworzenieRelacjiHandlowejService : ITworzenieRelacjiHandlowej
    {
        public void TworzenieRelacji(TworzenieRelacjiHandlowejArgs args)
        {

            if ((args.Relacja.Podrzedny.Kategoria == KategoriaHandlowa.Zakup) && args.Relacja.Podrzedny.Seria == "" && args.Relacja.Nadrzedny.Magazyn != null && args.Relacja.Nadrzedny.Magazyn.Symbol.StartsWith("F"))
            {
                args.Relacja.Podrzedny.Seria = args.Relacja.Nadrzedny.Magazyn.Symbol;
            }
            

        }
    }
}
