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
                return view;
            }
        }
    }

}
