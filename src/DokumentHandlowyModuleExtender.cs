using Soneta.Handel;

namespace DachyExt
{
    /// <summary>
    /// Kategorie dokumentów rozliczenia produkcji (własne numery kategorii handlowych; 302 to zamówienie filii ZF).
    /// </summary>
    public static class DokumentHandlowyModuleExtender
    {
        public const KategoriaHandlowa KATEGORIA_ROZLICZENIE = (KategoriaHandlowa)310;
        public const KategoriaHandlowa KATEGORIA_ROZLCIENIE_KOREKTA = (KategoriaHandlowa)311;
        public const KategoriaHandlowa KATEGORIA_KOSZTY_INNE = (KategoriaHandlowa)312;
        public const KategoriaHandlowa KATEGORIA_KOSZTY_TRASPORT = (KategoriaHandlowa)313;
    }
}
