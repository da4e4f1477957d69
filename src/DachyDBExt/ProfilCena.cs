// The project's own DachyDBExt module (its tables and rows): ProfilCena, the price of a profile in a material
// (the profile price list). Written from its callers in src/.
namespace DachyDBExt
{
    /// <summary>The price of a profile (Towar PROFIL.*) made of a material (MaterialAlg).</summary>
    public class ProfilCena : DachyExtModule.ProfilCenaRow
    {
    }
}
