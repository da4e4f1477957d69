/*
 * Exposes a KartaKregu built from the position in context; each read of the property constructs a
 * new instance.
 */
using Soneta.Business;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Kadry;
using DachyDBExt;
using Soneta.Towary;
using Soneta.Types;

namespace DachyExt
{
    public class KartaKreguWorker
    {

        [Context]
        public PozycjaDokHandlowego Pozycja { get; set; }

        public KartaKregu KartaKregu
        {
            get
            {
                return new KartaKregu(Pozycja);
            }
        }
    }

}
