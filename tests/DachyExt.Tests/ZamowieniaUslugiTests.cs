using System;
using System.Linq;
using DachyDBExt;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Towary;
using Soneta.Types;
using Xunit;

namespace DachyExt.Tests
{
    public class ZamowieniaUslugiTests
    {
        private static Towar Profil(Baza b)
        {
            var t = b.Towar("PROFIL.T18", "m2", TypTowaru.Usługa);
            t.Nazwa = "Trapez T18";
            t.Features["Asortyment"] = "\\Blachy\\";
            t.Features["ProfilSzerokosc"] = "1250";
            t.Features["SzerokoscCalkowita"] = 1180;
            t.Features["SzerokoscKrycia"] = 1100;
            t.Features["ZamowienieWymiary"] = true;
            t.Features["ZlecajNaProdukcje"] = true;
            return t;
        }

        private static Towar Krag(Baza b, string kod = "KR.1250.0.50.RAL8017")
        {
            var t = b.Towar(kod, "kg");
            t.Nazwa = "Krąg " + kod;
            t.Features["Asortyment"] = "\\Kręgi\\";
            t.Features["Szerokość"] = "1250";
            t.Features["Grubosc"] = "0.50";
            t.Features["Kolor"] = "RAL8017";
            t.Features["MbKg"] = 4.2;
            return t;
        }

        private static WymiarDachu Wymiar(Baza b, PozycjaDokHandlowego p, int arkuszy, double dlugosc)
        {
            var w = new WymiarDachu(p);
            DachyExtModule.GetInstance(b.Session).WymiaryDachu.AddRow(w);
            w.Arkuszy = arkuszy;
            w.Dlugosc = new Quantity(dlugosc, "mb");
            return w;
        }

        [Fact]
        public void ZatwierdzenieZF_DajeKartotekeWyrobuZKregu_IZamowienieCentraliZWymiarami()
        {
            var b = new Baza();
            var profil = Profil(b);
            var krag = Krag(b);
            b.Dokument("ZO", "MWG", b.Kontrahent("INNY"));
            var zf = b.Dokument("ZF", "F02", b.Kontrahent("FILIA2"));
            var p = b.Pozycja(zf, profil, 24.2);
            p.Features["SurowiecKrag"] = krag;
            Wymiar(b, p, 4, 5.5);

            b.Zatwierdz(zf);

            Assert.Equal("BL.T18.0.50.RAL8017", p.Towar.Kod);
            Assert.Equal(TypTowaru.Wyrób, p.Towar.Typ);
            Assert.Same(profil, p.Towar.Features["Profil"]);
            Assert.Same(krag, p.Towar.Features["SurowiecKrag"]);
            Assert.Equal(24.2, p.Ilosc.Value);
            var zo = zf.Podrzędne["Zamówienie centrali"].Dokument;
            Assert.Equal("MWG", zo.Magazyn.Symbol);
            Assert.Equal("F02", zo.Seria);
            Assert.Equal(zf.Numer.Numer, zo.Numer.Numer);
            var pzo = zo.Pozycje.Single();
            Assert.Same(p.Towar, pzo.Towar);
            var w = DachyExtModule.GetInstance(b.Session).WymiaryDachu.WgPozycja[pzo].Single();
            Assert.Equal(4, w.Arkuszy);
            Assert.Equal(22.0, w.IloscMB.Value);
            Assert.Equal(24.2, w.IloscM2.Value, 4);
        }

        [Fact]
        public void ZatwierdzenieZF_BrakWlasciwosciProfilu_Blad_PoUzupelnieniuKartotekaZParametrow()
        {
            var b = new Baza();
            var profil = Profil(b);
            var zf = b.Dokument("ZF", "F02", b.Kontrahent("FILIA2"));
            var p = b.Pozycja(zf, profil, 10);
            p.Features["Grubosc"] = "0.50";

            var e = Assert.Throws<Exception>(() => b.Zatwierdz(zf));
            Assert.Contains("nie ustawiono prawidłowo wszystkich właściwości", e.Message);
            Assert.True(zf.Bufor);
            Assert.Same(profil, p.Towar);
            Assert.Null(zf.Podrzędne["Zamówienie centrali"].Dokument);

            p.Features["Kolor"] = "RAL3009";
            b.Zatwierdz(zf);
            Assert.Equal("BL.T18.0.50.RAL3009", p.Towar.Kod);
            Assert.Equal("Trapez T18 RAL3009", p.Towar.Nazwa);
            Assert.Equal("m2", p.Towar.Jednostka.Kod);
            Assert.Equal(10, p.Ilosc.Value);
            Assert.NotNull(zf.Podrzędne["Zamówienie centrali"].Dokument);
        }

        [Fact]
        public void Zatwierdzanie_Zatwierdzajacy_ArchiwizacjaZamowieniaPrzezFakture_BladViesTylkoWSladzie()
        {
            var b = new Baza();
            var rs = (IRelacjeService)b.Session.GetService(typeof(IRelacjeService));
            var zo = b.Dokument("ZO", "MWG", b.Kontrahent("ZLYNIP", nip: "5260250275"));
            var p = b.Pozycja(zo, b.Towar("US.MONTAZ", "szt", TypTowaru.Usługa), 1, 100);
            b.Zatwierdz(zo);
            var wz = rs.NowyPodrzednyIndywidualny(new[] { zo }, "WZW", null, null).Single();
            b.Zatwierdz(wz);
            var fv = rs.NowyPodrzednyIndywidualny(new[] { wz }, "FV", null, null).Single();
            var slad = new System.IO.StringWriter();
            var sluchacz = new System.Diagnostics.TextWriterTraceListener(slad);
            System.Diagnostics.Trace.Listeners.Add(sluchacz);
            try
            {
                b.Zatwierdz(fv);
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(sluchacz);
            }

            Assert.False(fv.Bufor);
            Assert.Contains("VIES:ZLYNIP", slad.ToString());
            Assert.Same(b.Login.Operator, fv.Features["Zatwierdzajacy"]);
            Assert.True((bool)p.Features["Archiwalna"]);
            using (ITransaction t = b.Session.Logout(true))
            {
                fv.Stan = StanDokumentuHandlowego.Bufor;
                t.CommitUI();
            }
            Assert.False((bool)p.Features["Archiwalna"]);
        }

        [Fact]
        public void ZatwierdzeniePZ_NumeryPartiiKregowITasm()
        {
            var b = new Baza();
            var krag = Krag(b);
            var krag1000 = Krag(b, "KR.1000.0.50.RAL8017");
            krag1000.Features["Szerokość"] = "1000";
            var tasma = b.Towar("TA.0300.0.50", "mb");
            tasma.Features["Szerokość"] = "300";
            var bo = b.Dokument("BO", "MWG", null);
            b.Pozycja(bo, krag, 1000).Features["NrPartii"] = "0007_25_KR_1250";
            b.Pozycja(bo, tasma, 100).Features["NrPartii"] = "0012_25_TA_300";
            var pz = b.Dokument("PZ", "MWG", b.Kontrahent("HUTA"));
            pz.Data = new Date(2026, 3, 2);
            var p1 = b.Pozycja(pz, krag, 5000);
            var p2 = b.Pozycja(pz, krag1000, 4000);
            var wkret = b.Pozycja(pz, b.Towar("AK.WKRET", "szt"), 100);
            var wpisana = b.Pozycja(pz, krag, 3000);
            wpisana.Features["NrPartii"] = "WLASNY";
            var pzTasmy = b.Dokument("PZ 2", "MWG", b.Kontrahent("HUTA2"));
            pzTasmy.Data = new Date(2026, 3, 3);
            var p3 = b.Pozycja(pzTasmy, tasma, 500);

            b.Zatwierdz(pz);
            b.Zatwierdz(pzTasmy);

            Assert.Equal("0008_26_KR_1250", p1.Features["NrPartii"]);
            Assert.Equal("0009_26_KR_1000", p2.Features["NrPartii"]);
            Assert.Equal("", wkret.Features["NrPartii"]);
            Assert.Equal("WLASNY", wpisana.Features["NrPartii"]);
            Assert.Equal("0013_26_TA_300", p3.Features["NrPartii"]);
        }

        [Theory]
        [InlineData("MWG", "F01")]
        [InlineData("F03", "F03")]
        public void Serie_ZamowieniaZakupuISprzedazy_ZMagazynuStandardowego(string standardowy, string seria)
        {
            var b = new Baza();
            b.Login.Database.Items["StandardowyMagazyn"] = standardowy;
            var k = b.Kontrahent("KOWALSKI");
            var zo = b.Dokument("ZO", "MWG", k);
            var pz = b.Dokument("PZ", "F02", k);
            var dd = b.Dokument("DD", "MWG", k);
            var fv = b.Dokument("FV", "MWG", k);
            var fvZSeria = b.Dokument("FV", "MWG", k);
            fvZSeria.Seria = "X";
            Assert.Equal(seria, zo.Seria);
            Assert.Equal(seria, pz.Seria);
            Assert.Equal("", dd.Seria);
            Assert.Equal("", fv.Seria);

            b.Zatwierdz(fv);
            b.Zatwierdz(fvZSeria);
            Assert.Equal(seria, fv.Seria);
            Assert.Equal("X", fvZSeria.Seria);
        }
    }
}
