/*
 * Checks that the PanelZamowien view lists the lines of approved orders, leaving out a line marked
 * archival. It also checks that setting Kontrahent on the ZamowieniaParms held in the context
 * narrows the rows to that contractor.
 */
using System.Linq;
using Soneta.Business;
using Soneta.Handel;
using Xunit;

namespace DachyExt.Tests
{
    public class ZamowieniaTests
    {
        [Fact]
        public void PanelZamowien_ListujeAktywnePozycjeZamowien_IFiltrujeKontrahenta()
        {
            var b = new Baza();
            var blacha = b.Towar("BL.T18", "m2");
            var kowalski = b.Kontrahent("KOWALSKI");
            var nowak = b.Kontrahent("NOWAK");
            var zo1 = b.Dokument("ZO", "MWG", kowalski);
            var p1 = b.Pozycja(zo1, blacha, 10);
            var p2 = b.Pozycja(zo1, blacha, 5);
            var zo2 = b.Dokument("ZO", "MWG", nowak);
            var p3 = b.Pozycja(zo2, blacha, 7);
            b.Zatwierdz(zo1);
            b.Zatwierdz(zo2);
            // The flag is set after approval, so p2 drops out of the view while p1 of the same
            // order stays.
            p2.Features["Archiwalna"] = true;

            var panel = new PanelZamowien();
            var cx = b.Cx;
            panel.OnInitContext(cx);
            var wszystkie = panel.OnCreateView(cx).Rows.ToList();
            Assert.Equal(new Row[] { p1, p3 }, wszystkie);

            // Get returns the parameters from the same context the panel reads, so the change
            // shows in the next OnCreateView.
            cx.Get(out ZamowieniaParms parms);
            parms.Kontrahent = nowak;
            Assert.Equal(new Row[] { p3 }, panel.OnCreateView(cx).Rows.ToList());
        }
    }
}
