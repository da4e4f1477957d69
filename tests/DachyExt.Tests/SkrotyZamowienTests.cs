using System;
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Magazyny;
using Soneta.Towary;
using Xunit;

namespace DachyExt.Tests
{
    public class SkrotyZamowienTests
    {
        private static DokumentHandlowy Przyjmij(Baza b, string symbol, string magazyn, Towar towar, double ilosc, double cena = 10)
        {
            var d = b.Dokument(symbol, magazyn, b.Kontrahent("DOST" + towar.Kod));
            b.Pozycja(d, towar, ilosc, cena);
            b.Zatwierdz(d);
            return d;
        }

        private static DokumentHandlowy ZO(Baza b, Kontrahent k, Towar towar, double ilosc, double cena = 30)
        {
            var zo = b.Dokument("ZO", "MWG", k);
            b.Pozycja(zo, towar, ilosc, cena);
            b.Zatwierdz(zo);
            return zo;
        }

        private static PozycjaDokHandlowego Poz(DokumentHandlowy d) => d.Pozycje.Single();

        [Fact]
        public void WZ_NaZatwierdzonymZO_WydajeZMHTylkoPozycjeNaStanie()
        {
            var b = new Baza();
            var k = b.Kontrahent("KOWALSKI");
            var rynna = b.Towar("RY.125", "szt");
            var hak = b.Towar("HAK.1", "szt");
            Przyjmij(b, "PZ", "MH", rynna, 10);
            Przyjmij(b, "PZ", "MH", hak, 2);
            var zo = b.Dokument("ZO", "MWG", k);
            b.Pozycja(zo, rynna, 4, 30);
            b.Pozycja(zo, hak, 5, 8);
            b.Zatwierdz(zo);

            var wz = (DokumentHandlowy)b.Akcja("WZ", zo);

            Assert.Equal("WZT", wz.Definicja.Symbol);
            Assert.Equal("MH", wz.Magazyn.Symbol);
            Assert.Equal(k, wz.Kontrahent);
            var poz = Poz(wz);
            Assert.Equal(rynna, poz.Towar);
            Assert.Equal(4, poz.Ilosc.Value);
            Assert.Equal(zo.Pozycje.First(), poz.Nadrzędne["Zamówienie"].Pozycja);
            b.Zatwierdz(wz);
            Assert.Equal(6, b.Stan(rynna, "MH").Value);
        }

        [Fact]
        public void Faktura_ZatwierdzaWZIRobiFFDlaFirmyZZaliczka()
        {
            var b = new Baza();
            var k = b.Kontrahent("KOWALSKI");
            var rynna = b.Towar("RY.125", "szt");
            Przyjmij(b, "PZ", "MH", rynna, 10);
            var zo = ZO(b, k, rynna, 4);
            var rs = (IRelacjeService)b.Session.GetService(typeof(IRelacjeService));
            var zal = rs.NowyPodrzednyIndywidualny(new[] { zo }, "ZAL", null, null).Single();

            var fv = (DokumentHandlowy)b.Akcja("Faktura", zo);

            Assert.Equal("FF", fv.Definicja.Symbol);
            Assert.Equal(k, fv.Kontrahent);
            var wz = fv.Nadrzędne["Magazynowy"].Dokument;
            Assert.Equal("WZT", wz.Definicja.Symbol);
            Assert.False(wz.Bufor);
            Assert.Equal(6, b.Stan(rynna, "MH").Value);
            var poz = Poz(fv);
            Assert.Equal(4, poz.Ilosc.Value);
            Assert.Equal(120m, poz.WartoscCy.Value);
            Assert.Equal(Poz(wz), poz.Nadrzędne["Magazynowy"].Pozycja);
            Assert.Equal(zal, fv.Nadrzędne["Faktura zaliczkowa"].Dokument);
        }

        [Fact]
        public void DowodDostawy_NaPozycjach_JedenNaKontrahentaTylkoDlaPozycjiBezDD()
        {
            var b = new Baza();
            var k1 = b.Kontrahent("KOWALSKI");
            var k2 = b.Kontrahent("NOWAK");
            var rynna = b.Towar("RY.125", "szt");
            var p1 = Poz(ZO(b, k1, rynna, 1));
            var p2 = Poz(ZO(b, k1, rynna, 2));
            var p3 = Poz(ZO(b, k2, rynna, 3));

            var dd = ((ListaDokumentow)b.Akcja("Dowód dostawy", p1, p3)).Dokumenty;
            var ponownie = ((ListaDokumentow)b.Akcja("Dowód dostawy", p1, p2, p3)).Dokumenty;

            Assert.Equal(new[] { "DD", "DD" }, dd.Select(d => d.Definicja.Symbol));
            Assert.Equal(new[] { k1, k2 }, dd.Select(d => d.Kontrahent));
            Assert.Equal(new[] { 1.0 }, dd[0].Pozycje.Select(p => p.Ilosc.Value));
            Assert.Equal(3, Poz(dd[1]).Ilosc.Value);
            Assert.Equal(3, ponownie.Count);
            Assert.Equal(dd, ponownie.Take(2));
            Assert.Equal(p2, Poz(ponownie[2]).Nadrzędne["Zamówienie"].Pozycja);
        }

        [Fact]
        public void MM_NaZOZFilii_PrzesuwaZMHDoFiliiIZatwierdza()
        {
            var b = new Baza();
            var filia = b.Kontrahent("FILIA1");
            var rynna = b.Towar("RY.125", "szt");
            Przyjmij(b, "PZ", "MH", rynna, 10);
            var zf = b.Dokument("ZF", "F01", filia);
            b.Pozycja(zf, rynna, 3, 30);
            b.Zatwierdz(zf);
            var zo = zf.Podrzędne["Zamówienie centrali"].Dokument;
            b.Zatwierdz(zo);

            var mm = ((ListaDokumentow)b.Akcja("MM", zo)).Dokumenty.Single();

            Assert.Equal("MM", mm.Definicja.Symbol);
            Assert.Equal("MH", mm.Magazyn.Symbol);
            Assert.Equal("F01", mm.MagazynDo.Symbol);
            Assert.False(mm.Bufor);
            Assert.Equal(Poz(zo), Poz(mm).Nadrzędne["Zamówienie"].Pozycja);
            var mmp = mm.Podrzędne["Przyjęcie MM"].Dokument;
            Assert.Equal("F01", mmp.Magazyn.Symbol);
            Assert.Equal(3, b.Stan(rynna, "F01").Value);
            Assert.Equal(7, b.Stan(rynna, "MH").Value);
        }

        [Fact]
        public void ZatwierdzIArchiwum_NaPozycjach()
        {
            var b = new Baza();
            var k = b.Kontrahent("KOWALSKI");
            var rynna = b.Towar("RY.125", "szt");
            var zo = b.Dokument("ZO", "MWG", k);
            var p1 = b.Pozycja(zo, rynna, 1);
            var p2 = b.Pozycja(zo, rynna, 2);

            b.Akcja("Zatwierdź", p1, p2);
            b.Akcja("Archiwum", p2);

            Assert.Equal(StanDokumentuHandlowego.Zatwierdzony, zo.Stan);
            Assert.False((bool)p1.Features["Archiwalna"]);
            Assert.True((bool)p2.Features["Archiwalna"]);
        }
    }
}
