/*
 * Provides a toolbar action on a coil Towar that creates product cards from it, one for each
 * profile chosen in a parameter object. TworzKartotekeParms holds that selection and its pick
 * list. Funkcja walks the selection and passes each profile, together with the coil, to
 * DachyKartotekaWorker.TworzKartotekeWyrobu.
 */
using Soneta.Business;
using Soneta.Towary;
using Soneta.Types;
using Soneta.Business.UI;
using Soneta.Tools;
using Soneta.Magazyny;
using System.Collections.Generic;
using System;
using DachyDBExt;
namespace DachyExt
{
    public class FunkcjaGenerujKartoteki
    {
        public class TworzKartotekeParms : ContextBase
        {
            public TworzKartotekeParms(Context context) : base(context) { }

            /// <summary>
            /// Starts as an empty array, so Funkcja's loop runs zero times when nothing is chosen.
            /// </summary>
            private Towar[] profile = new Soneta.Towary.Towar[0];
            [Soneta.Tools.PriorityAttribute(10)]
            [Soneta.Types.Caption("Generuj kartoteki dla wybranych profili")]

            public Towar[] Profile
            {
                get
                {
                    return profile;
                }
                set
                {
                    profile = value;
                    OnChanged(EventArgs.Empty);
                }
            }
            public object GetListProfile()
            {
                return DachyKartotekaWorker.GetListProfilFN(Context.Session);

            }
        }
        [Context]
        public Towar Krag { get; set; }

        [Context]
        public TworzKartotekeParms Parms { get; set; }


        [Action("Twórz karoteki wyrobów"
            , Mode = ActionMode.SingleSession, Target = ActionTarget.ToolbarWithText)]
        public Towar Funkcja()
        {
            List<Towar> kartoteki = new List<Towar>();
            if (Parms != null)
            {
                foreach (var profil in Parms.Profile)
                {
                    var kartoteka = DachyKartotekaWorker.TworzKartotekeWyrobu(profil, Krag);
                    if (kartoteka != null)
                    {
                        kartoteki.Add(kartoteka);
                    }
                }
            }
            if (kartoteki.Count > 0)
            {
                return kartoteki[0];
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Shows the action only when the coil's code starts with "KR.", the same prefix
        /// GetListWskazKrag in RozliczenieExtender filters on.
        /// </summary>
        public static bool IsVisibleFunkcja(Towar t)
        {
            return t.Kod.StartsWith("KR.");

        }

    }
}
