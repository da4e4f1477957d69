/*
 * Provides a view of ProfilCeny rows filtered by profile item and by the Material column matching
 * Powloka. Each filter applies only when its value is set, and with neither set the view is
 * unfiltered. A new view is created on every read.
 */
using Soneta.Business;
using Soneta.Handel;
using Soneta.Towary;
using System.Xml.Serialization;
using DachyDBExt;
using Soneta.Data;

namespace DachyExt
{
    public class CenyProfiliExtender
    {
        [Context]
        public Context Cx { get; set; }

        public Towar Profil { get; set; }
        public string Powloka { get; set; }
        public object CenyProfilPowloki
        {
            get
            {
                DachyExtModule dm = DachyExtModule.GetInstance(Cx.Session);
                var view = dm.ProfilCeny.CreateView();
                if (Profil != null)
                    view.Condition &= new FieldCondition.Equal("Profil", Profil);
                if (!string.IsNullOrEmpty(Powloka))
                    view.Condition &= new FieldCondition.Equal("Material", Powloka);
                return view;
            }
        }
    }

}
