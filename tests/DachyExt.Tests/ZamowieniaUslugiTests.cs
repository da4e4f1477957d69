/*
 * Tests the DachyExt order handling: what approving ZF, FV, PZ and related documents does, and how
 * PozZamDachuWorker turns a profile and its dimension rows into a product card, quantity and
 * price. It also covers the statuses and linked documents reported by PozycjaZamInfoWorker and
 * ZamDachInfoWorker, the data ZamWydrukInfoWorker gives to printouts, and the Zlecenie, Generuj
 * zlecenia produkcyjne, Rozlicz and Rezerwuj actions. Profil, Krag and Obrobka build cards
 * carrying the Features that this code reads, and Wymiar adds a WymiarDachu row to a line.
 * Podrzedny makes one child document through IRelacjeService, answering the warehouse prompt when
 * a symbol is given. Single tests switch on CfgDachyConfigExtender options or set the database's
 * StandardowyMagazyn item before checking what those settings unlock.
 */
using System;
using System.Linq;
using DachyDBExt;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Towary;
using Soneta.Types;
using Xunit;

namespace DachyExt.Tests
{
    public class ZamowieniaUslugiTests
    {
        /// <summary>
        /// A profile service card whose SzerokoscKrycia of 1100 turns metres into square metres at
        /// a factor of 1.1, flagged for dimension entry and for production.
        /// </summary>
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

        /// <summary>
        /// A coil card whose Grubosc and Kolor supply the thickness and colour parts of a product
        /// code; the kod argument allows a second coil of another width.
        /// </summary>
        private static Towar Krag(Baza b, string kod = "KR.1250.0,50.RAL8017")
        {
            var t = b.Towar(kod, "kg");
            t.Nazwa = "Krąg " + kod;
            t.Features["Asortyment"] = "\\Kręgi\\";
            t.Features["Szerokość"] = "1250";
            t.Features["Grubosc"] = "0,50";
            t.Features["Kolor"] = "RAL8017";
            t.Features["MbKg"] = 4.2;
            return t;
        }

        /// <summary>
        /// The row is added to the module table before its fields are set; the length is in mb.
        /// </summary>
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
            // The line names only the profile and a coil; approval builds the product card from
            // them.
            p.Features["SurowiecKrag"] = krag;
            Wymiar(b, p, 4, 5.5);

            b.Zatwierdz(zf);

            // PROFIL.T18 becomes BL.T18 with the coil's thickness and colour appended, and the new
            // Wyrób card keeps references to the profile and the coil.
            Assert.Equal("BL.T18.0,50.RAL8017", p.Towar.Kod);
            Assert.Equal(TypTowaru.Wyrób, p.Towar.Typ);
            Assert.Same(profil, p.Towar.Features["Profil"]);
            Assert.Same(krag, p.Towar.Features["SurowiecKrag"]);
            Assert.Equal(24.2, p.Ilosc.Value);
            // The central ZO made on approval sits in MWG but keeps the ZF's series and number.
            var zo = zf.Podrzędne["Zamówienie centrali"].Dokument;
            Assert.Equal("MWG", zo.Magazyn.Symbol);
            Assert.Equal("F02", zo.Seria);
            Assert.Equal(zf.Numer.Numer, zo.Numer.Numer);
            var pzo = zo.Pozycje.Single();
            Assert.Same(p.Towar, pzo.Towar);
            // The dimension row is copied onto the central line: 4 sheets × 5.5 mb = 22 mb, × 1.1
            // = 24.2 m2.
            var w = DachyExtModule.GetInstance(b.Session).WymiaryDachu.WgPozycja[pzo].Single();
            Assert.Equal(4, w.Arkuszy);
            Assert.Equal(22.0, w.IloscMB.Value);
            Assert.Equal(24.2, w.IloscM2.Value, 4);

            // A second ZF gives thickness and colour on the line instead of through a coil; the
            // same values find the existing card, so no second BL card appears.
            var zf2 = b.Dokument("ZF", "F03", b.Kontrahent("FILIA3"));
            var p2 = b.Pozycja(zf2, profil, 5);
            p2.Features["Grubosc"] = "0,50";
            p2.Features["Kolor"] = "RAL8017";
            b.Zatwierdz(zf2);
            Assert.Same(p.Towar, p2.Towar);
            Assert.Single(TowaryModule.GetInstance(b.Session).Towary, t => t.Kod.StartsWith("BL."));
        }

        [Fact]
        public void ZatwierdzenieZF_BrakWlasciwosciProfilu_Blad_PoUzupelnieniuKartotekaZParametrow()
        {
            var b = new Baza();
            var profil = Profil(b);
            var zf = b.Dokument("ZF", "F02", b.Kontrahent("FILIA2"));
            var p = b.Pozycja(zf, profil, 10);
            // Only thickness is given, with neither colour nor coil.
            p.Features["Grubosc"] = "0,50";

            // Approval throws with the message checked below and changes nothing: the ZF stays in
            // buffer, the line keeps the profile and no central order exists.
            var e = Assert.Throws<Exception>(() => b.Zatwierdz(zf));
            Assert.Contains("nie ustawiono prawidłowo wszystkich właściwości", e.Message);
            Assert.True(zf.Bufor);
            Assert.Same(profil, p.Towar);
            Assert.Null(zf.Podrzędne["Zamówienie centrali"].Dokument);

            // Once the colour is added, approval builds BL.T18.0,50.RAL3009, named from the
            // profile name plus the colour, in m2, keeping the 10 m2 quantity.
            p.Features["Kolor"] = "RAL3009";
            b.Zatwierdz(zf);
            Assert.Equal("BL.T18.0,50.RAL3009", p.Towar.Kod);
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
            // The test expects the VIES check for this contractor to fail.
            var zo = b.Dokument("ZO", "MWG", b.Kontrahent("ZLYNIP", nip: "5260250275"));
            var p = b.Pozycja(zo, b.Towar("US.MONTAZ", "szt", TypTowaru.Usługa), 1, 100);
            b.Zatwierdz(zo);
            var wz = rs.NowyPodrzednyIndywidualny(new[] { zo }, "WZW", null, null).Single();
            b.Zatwierdz(wz);
            var fv = rs.NowyPodrzednyIndywidualny(new[] { wz }, "FV", null, null).Single();
            // A listener on a StringWriter captures what approval writes to Trace; the finally
            // block removes it so it does not outlive the test.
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

            // The FV is approved despite the VIES failure, which shows only in the trace as VIES:
            // followed by the contractor code.
            Assert.False(fv.Bufor);
            Assert.Contains("VIES:ZLYNIP", slad.ToString());
            // Approval records the logged-in operator in Zatwierdzajacy and archives the order
            // line behind the invoice; returning the FV to buffer clears the flag.
            Assert.Same(b.Login.Operator, fv.Features["Zatwierdzajacy"]);
            Assert.True((bool)p.Features["Archiwalna"]);
            b.Stan(fv, StanDokumentuHandlowego.Bufor);
            Assert.False((bool)p.Features["Archiwalna"]);

            var zd = b.Dokument("ZD", "F03", b.Kontrahent("HUTA"));
            var zdPoz = new[] { b.Pozycja(zd, b.Towar("RY.125", "szt"), 10, 20), b.Pozycja(zd, b.Towar("HAK.1", "szt"), 5, 8) };
            // A PZ made from a ZD: approving it archives every ZD line, and returning it to buffer
            // undoes that.
            var pz = rs.NowyPodrzednyIndywidualny(new[] { zd }, "PZ", null, null).Single();
            b.Zatwierdz(pz);
            Assert.All(zdPoz, z => Assert.True((bool)z.Features["Archiwalna"]));
            b.Stan(pz, StanDokumentuHandlowego.Bufor);
            Assert.All(zdPoz, z => Assert.False((bool)z.Features["Archiwalna"]));
        }

        [Fact]
        public void ZatwierdzeniePZ_NumeryPartiiKregowITasm()
        {
            var b = new Baza();
            var krag = Krag(b);
            var krag1000 = Krag(b, "KR.1000.0,50.RAL8017");
            krag1000.Features["Szerokość"] = "1000";
            var tasma = b.Towar("TA.0300.0,50", "mb");
            tasma.Features["Szerokość"] = "300";
            // The BO lines carry the last lot numbers already used: 0007 for coils and 0012 for
            // strip.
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

            // On approval, coils continue from 0007 to 0008 and 0009 in line order and strip
            // continues from 0012 to 0013, each with KR or TA and its Szerokość value at the end.
            b.Zatwierdz(pz);
            b.Zatwierdz(pzTasmy);

            Assert.Equal("0008_26_KR_1250", p1.Features["NrPartii"]);
            Assert.Equal("0009_26_KR_1000", p2.Features["NrPartii"]);
            // The screw line, whose card has no Szerokość, is left with an empty number, and the
            // line filled in by hand keeps its value.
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
            // Set before any document exists; the two rows expect series F01 when it is MWG and
            // F03 when it is F03.
            b.Login.Database.Items["StandardowyMagazyn"] = standardowy;
            var k = b.Kontrahent("KOWALSKI");
            var zo = b.Dokument("ZO", "MWG", k);
            var pz = b.Dokument("PZ", "F02", k);
            var pzMH = b.Dokument("PZ", "MH", k);
            var zd = b.Dokument("ZD", "F03", k);
            b.Pozycja(zd, b.Towar("RY.125", "szt"), 10, 20);
            var pzZZD = ((IRelacjeService)b.Session.GetService(typeof(IRelacjeService))).NowyPodrzednyIndywidualny(new[] { zd }, "PZ", null, null).Single();
            var dd = b.Dokument("DD", "MWG", k);
            var fv = b.Dokument("FV", "MWG", k);
            var fvZSeria = b.Dokument("FV", "MWG", k);
            fvZSeria.Seria = "X";
            // The ZO and the PZ in MH take the standard series, the PZ in F02 takes F02 and the PZ
            // made from a ZD in F03 takes F03.
            Assert.Equal(seria, zo.Seria);
            Assert.Equal("F02", pz.Seria);
            Assert.Equal(seria, pzMH.Seria);
            Assert.Equal("F03", pzZZD.Seria);
            var zdBezMagazynu = b.Dokument("ZD", "MH", k);
            // With the ZD's warehouse cleared, its PZ falls back to the standard series.
            zdBezMagazynu.Magazyn = null;
            b.Pozycja(zdBezMagazynu, b.Towar("RY.150", "szt"), 1, 20);
            Assert.Equal(seria, ((IRelacjeService)b.Session.GetService(typeof(IRelacjeService))).NowyPodrzednyIndywidualny(new[] { zdBezMagazynu }, "PZ", null, null).Single().Seria);
            // DD and FV start without a series; the FV gets the standard one on approval, while
            // the one already set to X keeps it.
            Assert.Equal("", dd.Seria);
            Assert.Equal("", fv.Seria);

            b.Zatwierdz(fv);
            b.Zatwierdz(fvZSeria);
            Assert.Equal(seria, fv.Seria);
            Assert.Equal("X", fvZSeria.Seria);
        }

        [Fact]
        public void PozycjaZamowienia_ProfilIWlasciwosci_DajaKartotekeWyrobu_WymiaryICeneZCennikaProfili()
        {
            var b = new Baza();
            var profil = Profil(b);
            var krag = Krag(b);
            // The product card already exists with this profile and coil, so the worker is
            // expected to switch to it rather than build one.
            var wyrob = b.Towar("BL.T18.0,50.RAL8017", "m2", TypTowaru.Wyrób);
            wyrob.Features["Asortyment"] = "\\Blachy\\";
            wyrob.Features["Profil"] = profil;
            wyrob.Features["SurowiecKrag"] = krag;
            wyrob.Features["SzerokoscKrycia"] = 1100;
            wyrob.Features["ZamowienieWymiary"] = true;
            // A price of 30 for STAL on this profile, which the line selects through MaterialAlg.
            DachyExtModule.GetInstance(b.Session).ProfilCeny.AddRow(new ProfilCena { Profil = profil, Material = "STAL", Cena = 30m });
            var zo = b.Dokument("ZO", "MWG", b.Kontrahent("KOWALSKI"));
            // The line is created without a card and added to the table before the worker sets
            // one.
            var p = new PozycjaDokHandlowego(zo);
            b.HM.PozycjeDokHan.AddRow(p);
            p.Features["MaterialAlg"] = "STAL";
            Wymiar(b, p, 4, 5.5);
            Wymiar(b, p, 2, 3);
            // The two rows, 4 × 5.5 and 2 × 3, give 28 mb of sheet.
            var w = (PozZamDachuWorker)Host.CreateWorker("PozZamDachu", p);

            // Choosing the profile keeps it on the line, copies ZlecajNaProdukcje and sets the
            // quantity from the rows: 28 mb × 1.1 = 30.8 m2.
            w.Towar = profil;
            Assert.Same(profil, p.Towar);
            Assert.True((bool)p.Features["ZlecajNaProdukcje"]);
            Assert.Equal(30.8, p.Ilosc.Value, 4);
            // Thickness alone does not yet match a card.
            w.Grubosc = "0,50";
            Assert.Same(profil, p.Towar);
            // With the colour added, the line switches to the existing card, keeps the coil and
            // takes 30 from the price list; sheets total 4 + 2 = 6, and the shortest and longest
            // rows are 3 and 5.5.
            w.Kolor = "RAL8017";

            Assert.Same(wyrob, p.Towar);
            Assert.Same(krag, p.Features["SurowiecKrag"]);
            Assert.Equal(30.0, p.Cena.Value);
            Assert.Equal(30.8, w.IloscM2.Value, 4);
            Assert.Equal("m2", w.IloscM2.Symbol);
            Assert.Equal(28.0, w.IloscMB.Value, 4);
            Assert.Equal(6, w.IloscArkuszy);
            Assert.Equal(3.0, w.WymiarMin.Value);
            Assert.Equal(5.5, w.WymiarMax.Value);
            Assert.Equal(30.8, p.Ilosc.Value, 4);

            var p2 = new PozycjaDokHandlowego(zo);
            b.HM.PozycjeDokHan.AddRow(p2);
            var w2 = (PozZamDachuWorker)Host.CreateWorker("PozZamDachu", p2);
            // On a second line with no rows, choosing the profile goes straight to the existing
            // card and copies its colour to the line.
            w2.Towar = profil;
            Assert.Same(wyrob, p2.Towar);
            Assert.Equal("RAL8017", p2.Features["Kolor"]);
            // With no rows, both bounds come from the card's Dlugosc, and 2500 reads as 2.5.
            wyrob.Features["Dlugosc"] = 2500;
            Assert.Equal(2.5, w2.WymiarMin.Value);
            Assert.Equal(2.5, w2.WymiarMax.Value);

            var p3 = b.Pozycja(zo, krag, 100);
            var w3 = (PozZamDachuWorker)Host.CreateWorker("PozZamDachu", p3);
            // On a coil line, setting a colour leaves Towar null, and the quantity cannot be
            // edited.
            w3.Kolor = "RAL9005";
            Assert.Null(p3.Towar);
            Assert.True(w3.IsReadOnlyIlosc());
        }

        /// <summary>
        /// Makes one child of d with the given symbol; a warehouse symbol answers the prompt
        /// through the callback, and null passes no HandlerSet.
        /// </summary>
        private static DokumentHandlowy Podrzedny(Baza b, DokumentHandlowy d, string symbol, string magazyn = null)
        {
            var rs = (IRelacjeService)b.Session.GetService(typeof(IRelacjeService));
            var h = magazyn == null ? null : new HandlerSet { WybierzMagazynCallback = cx => b.Magazyn(magazyn) };
            return rs.NowyPodrzednyIndywidualny(new[] { d }, symbol, null, h).Single();
        }

        [Fact]
        public void PozycjaZamowienia_StatusProdukcjiZDokumentowZNiejPowstalych_IPokazROZ()
        {
            var b = new Baza();
            var wyrob = b.Towar("BL.T18.0,50.RAL8017", "m2", TypTowaru.Wyrób);
            var zo = b.Dokument("ZO", "MWG", b.Kontrahent("KOWALSKI"));
            var p = b.Pozycja(zo, wyrob, 30, 25);
            p.Features["ZlecajNaProdukcje"] = true;
            // The worker is read again after each step, so the same instance shows every later
            // status.
            var w = (PozycjaZamInfoWorker)Host.CreateWorker("PozycjaZamInfo", p);
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.Bufor, w.StatusProdukcja);
            b.Zatwierdz(zo);
            // After approval the status is Zamowione, shown with text #B10000 on background
            // #CF5050, and "Pokaż ROZ" is offered only once a ROZ exists.
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.Zamowione, w.StatusProdukcja);
            Assert.Equal("#B10000", w.StatusKolor);
            Assert.Equal("#CF5050", w.BgKolorolorStan);
            Assert.DoesNotContain("Pokaż ROZ", Host.ActionsFor(b.Cx, p));

            // Each child in the chain moves the status on: ZLECP, then a printed ZLECP with
            // WydrukOperator set, then ROZ, PWP, RD, WZW and FV.
            var zlecp = Podrzedny(b, zo, "ZLECP", "MP");
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.ZlecenieProdukcyjne, w.StatusProdukcja);
            zlecp.Features["WydrukOperator"] = "ADMIN";
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.WydrukowaneZlecenie, w.StatusProdukcja);
            var roz = Podrzedny(b, zlecp, "ROZ");
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.wRozliczeniu, w.StatusProdukcja);
            // The action returns the ROZ itself.
            Assert.Same(roz, b.Akcja("Pokaż ROZ", p));
            var pwp = Podrzedny(b, roz, "PWP", "MWG");
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.Rozliczone, w.StatusProdukcja);
            var rd = Podrzedny(b, zo, "RD");
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.Zarezerowane, w.StatusProdukcja);
            var wz = Podrzedny(b, zo, "WZW");
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.WZ, w.StatusProdukcja);
            Assert.Equal("#000070", w.StatusKolor);
            var fv = Podrzedny(b, wz, "FV");
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.Faktura, w.StatusProdukcja);

            // Each property returns the document made at its step, and CenaSprInfo returns the
            // line's price of 25.
            Assert.Same(zlecp, w.Zlecenie);
            Assert.Same(roz, w.ROZ);
            Assert.Same(pwp, w.PWP);
            Assert.Same(rd, w.Rezerwacja);
            Assert.Same(wz, w.WZ);
            Assert.Same(fv, w.FV);
            Assert.Equal(25m, w.CenaSprInfo);
        }

        [Fact]
        public void PozycjaZamowieniaFilii_StatusyWKolejnosci_StanFiliiPrzedPrzesunieciem()
        {
            var b = new Baza();
            var blacha = b.Towar("BL.T35.0,50.RAL3009", "m2", TypTowaru.Wyrób);
            var zf = b.Dokument("ZF", "F02", b.Kontrahent("FILIA2"));
            var p = b.Pozycja(zf, blacha, 10);
            // A service line on the same ZF, which reports Usługa instead of the production
            // statuses.
            var usluga = b.Pozycja(zf, b.Towar("US.TRANSPORT", "szt", TypTowaru.Usługa), 1);
            var w = (PozycjaZamInfoWorker)Host.CreateWorker("PozycjaZamInfo", p);
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.Bufor, w.StatusProdukcja);
            b.Zatwierdz(zf);
            // After the ZF is approved, approving the central ZO, stock arriving in MH and an MM
            // each move the status on.
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.PrzekazaneDoCentrali, w.StatusProdukcja);
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.Usługa, new PozycjaZamInfoWorker { Pozycja = usluga }.StatusProdukcja);
            var zo = zf.Podrzędne["Zamówienie centrali"].Dokument;
            b.Zatwierdz(zo);
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.ZatwierdzoneCentrala, w.StatusProdukcja);
            // 10 m2 in MH against the 10 m2 ordered.
            b.Przyjmij(blacha, "MH", 10);
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.NaStanieCentrala, w.StatusProdukcja);
            var mm = Podrzedny(b, zo, "MM", "MH");
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.MM, w.StatusProdukcja);
            Assert.Same(mm, w.MM);
            // 11 m2 received in the branch warehouse F02 against 10 ordered makes the line
            // NaStanie, and StanMagazynowyFiia reports 11.
            b.Przyjmij(blacha, "F02", 11);
            Assert.Equal(11, w.StanMagazynowyFiia.Value);
            Assert.Equal(ZamowieniaParms.StanMagazynuWybor.NaStanie, w.JestNaStanie);
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.NaStanie, w.StatusProdukcja);
        }

        [Fact]
        public void Zamowienie_StatusNajnizszyZPozycji_CzesciowoNaStanie_DokumentyDlaFiltrowKodow()
        {
            var b = new Baza();
            var rynna = b.Towar("AK.RYNNA", "szt");
            var hak = b.Towar("AK.HAK", "szt");
            // 8 gutters in MH cover the 5 ordered; the 3 hooks have no stock.
            b.Przyjmij(rynna, "MH", 8);
            var zo = b.Dokument("ZO", "MWG", b.Kontrahent("KOWALSKI"));
            b.Pozycja(zo, rynna, 5);
            b.Pozycja(zo, hak, 3);
            b.Zatwierdz(zo);
            var w = (ZamDachInfoWorker)Host.CreateWorker("ZamDachInfo", zo);

            // StatusInfo lists each line's stock state, so the order counts as Czesciowo while
            // StatusPodstawowy reports NaStanie with the colour #006020.
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.NaStanie, w.StatusPodstawowy);
            Assert.Equal("NaStanie,Brak", w.StatusInfo);
            Assert.Equal(ZamowieniaParms.StanMagazynuWybor.Czesciowo, w.JestNaStanie);
            Assert.Equal("#006020", w.GetAppearanceStatusInfo().ForeColor);
            Assert.Null(w.DD);

            // DD, ZLECP and WZW children are made from the order, after which StatusPodstawowy
            // moves to WZ.
            var dd = Podrzedny(b, zo, "DD");
            var zlecp = Podrzedny(b, zo, "ZLECP", "MP");
            var wz = Podrzedny(b, zo, "WZW");
            Assert.Same(dd, w.DD);
            Assert.Same(zlecp, w.Zlecenie);
            Assert.Same(wz, w.WZ);
            Assert.Equal(PozycjaZamInfoWorker.StatuPozycjiZamowien.WZ, w.StatusPodstawowy);
            // The worker's properties work as FieldCondition paths under Workers.ZamDachInfo, both
            // as a document and through its ID, to find this ZO among the ZO documents.
            var zamowienia = b.HM.DokHandlowe.WgDefinicja[b.HM.DefDokHandlowych.WgSymbolu["ZO"]];
            Assert.Equal(new[] { zo }, zamowienia[new FieldCondition.Equal("Workers.ZamDachInfo.DD", dd)].ToArray());
            Assert.Equal(new[] { zo }, zamowienia[new FieldCondition.Equal("Workers.ZamDachInfo.WZ.ID", wz.ID)].ToArray());
        }

        [Fact]
        public void WydrukZamowieniaIDowoduDostawy_LinieZWymiarami_FiliaDostawaKontakt()
        {
            var b = new Baza();
            var crm = CRMModule.GetInstance(b.Session);
            var wyrob = b.Towar("BL.T18.0,50.RAL8017", "m2", TypTowaru.Wyrób);
            wyrob.Nazwa = "Trapez T18 RAL8017";
            wyrob.Features["SzerokoscKrycia"] = 1100;
            wyrob.Features["ZamowienieWymiary"] = true;
            var k = b.Kontrahent("KOWALSKI");
            var zf = b.Dokument("ZF", "F02", k);
            // 30.8 m2 at 30 gives the 924 value on the first print line.
            var p = b.Pozycja(zf, wyrob, 30.8, 30);
            p.Features["Grubosc"] = "0,50";
            p.Features["Foliowac"] = true;
            // Each of the two rows prints as its own line after the position, three lines in all.
            Wymiar(b, p, 4, 5.5);
            Wymiar(b, p, 2, 3);
            b.Zatwierdz(zf);
            var zo = zf.Podrzędne["Zamówienie centrali"].Dokument;
            // A contact person with a mobile phone and a delivery location are set on the central
            // ZO.
            var osoba = new KontaktOsoba { Kontrahent = k, Imie = "Jan", Nazwisko = "Nowak", Stanowisko = "Kierownik" };
            crm.KontaktyOsoby.AddRow(osoba);
            osoba.Kontakt.TelefonKomorkowy = "600100200";
            var budowa = new Lokalizacja { Kontrahent = k, Nazwa = "Budowa Lipowa" };
            crm.Lokalizacje.AddRow(budowa);
            zo.OsobaKontrahenta = osoba;
            zo.OdbiorcaMiejsceDostawy = budowa;

            var w = (ZamWydrukInfoWorker)Host.CreateWorker("ZamWydrukInfo", zo);
            var linie = w.Pozycje;
            Assert.Equal(3, linie.Count);
            Assert.Equal("ZF 1[ZO 1/F02]", linie[0].Zamowienie);
            // The product name has " L FOLIA" appended for this line.
            Assert.Equal("Trapez T18 RAL8017 L FOLIA", linie[0].Towar);
            Assert.Equal(924m, linie[0].Wartosc.Value);
            Assert.Equal("4.00 szt", linie[1].WymIloscS);
            Assert.Equal(5.5, linie[1].WymDlugosc.Value);
            // 4 × 5.5 × 1.1 = 24.2 m2; the second row prints 2 × 3 = 6 mb.
            Assert.Equal(24.2, linie[1].IloscRazem.Value, 4);
            Assert.Equal("6.00 mb", linie[2].WymMBS);
            Assert.Equal("F02", w.FiliaInfo);
            Assert.Equal("Budowa Lipowa", w.NazwaDostawa);
            Assert.Same(budowa.Adres, w.AdresDostawy);
            // KontaktInfo is the name, the position in brackets, then " tel. " and the mobile;
            // once the landline is set, TelefonInfo joins both numbers with ", ".
            Assert.Equal("Jan Nowak[Kierownik] tel. 600100200", w.KontaktInfo);
            osoba.Adres.Telefon = "22 100";
            Assert.Equal("600100200, 22 100", w.TelefonInfo);

            var inne = new Lokalizacja { Kontrahent = k, Nazwa = "Plac Kowalskiego" };
            crm.Lokalizacje.AddRow(inne);
            // For the DD print, the order's LokalizacjaZam feature wins over
            // OdbiorcaMiejsceDostawy, and with no contact person the phones come from the
            // contractor.
            zo.Features["LokalizacjaZam"] = inne;
            zo.OsobaKontrahenta = null;
            k.Kontakt.TelefonKomorkowy = "500";
            k.Adres.Telefon = "81 700";
            var wdd = (ZamWydrukInfoWorker)Host.CreateWorker("ZamWydrukInfo", Podrzedny(b, zo, "DD"));
            // The DD print lists the order's three lines and exposes the ZO.
            Assert.Equal(3, wdd.Pozycje.Count);
            Assert.Same(zo, wdd.ZO);
            Assert.Equal("Plac Kowalskiego", wdd.NazwaDostawa);
            Assert.Equal("500, 81 700", wdd.TelefonInfo);
            // For a ZO with no contractor, KontaktInfo keeps only " tel. " and the delivery name
            // and address are null.
            var bez = (ZamWydrukInfoWorker)Host.CreateWorker("ZamWydrukInfo", b.Dokument("ZO", "MWG", null));
            Assert.Equal(" tel. ", bez.KontaktInfo);
            Assert.Null(bez.NazwaDostawa);
            Assert.Null(bez.AdresDostawy);
        }

        /// <summary>
        /// A service card in mb under the ObróbkiUsługa range with a colour; tests flag its order
        /// line ZlecajNaProdukcje.
        /// </summary>
        private static Towar Obrobka(Baza b)
        {
            var t = b.Towar("OU.ALU.25", "mb", TypTowaru.Usługa);
            t.Features["Asortyment"] = "\\ObróbkiUsługa\\";
            t.Features["Kolor"] = "RAL8017";
            return t;
        }

        [Fact]
        public void Zlecenie_ZleceniaProdukcyjneDlaPozycjiDoProdukcji_NumerPartiiIRezerwowanie()
        {
            var b = new Baza();
            var obrobka = Obrobka(b);
            var wyrob = b.Towar("BL.T18.0,50.RAL8017", "m2", TypTowaru.Wyrób);
            wyrob.Features["Asortyment"] = "\\Blachy\\";
            var zo = b.Dokument("ZO", "MWG", b.Kontrahent("KOWALSKI"));
            var p = b.Pozycja(zo, obrobka, 12);
            p.Features["ZlecajNaProdukcje"] = true;
            b.Pozycja(zo, b.Towar("AK.HAK", "szt"), 5);
            b.Zatwierdz(zo);
            // Zlecenie is not offered until UzywajZlecenProdukcyjnych is switched on, which here
            // happens after the order is approved.
            Assert.DoesNotContain("Zlecenie", Host.ActionsFor(b.Cx, zo));
            new CfgDachyConfigExtender { Session = b.Login.ConfigSession }.UzywajZlecenProdukcyjnych = true;

            // The result is an approved ZLECP in MP holding only the flagged 12 mb line; the hook
            // is left out.
            var zlecp = Assert.IsType<DokumentHandlowy>(b.Akcja("Zlecenie", zo));
            Assert.Equal("ZLECP", zlecp.Definicja.Symbol);
            Assert.Equal("MP", zlecp.Magazyn.Symbol);
            Assert.False(zlecp.Bufor);
            Assert.Equal(12, zlecp.Pozycje.Single().Ilosc.Value);
            // The flagged line gets a lot number made of the order number and contractor code and
            // is marked Rezerwowac.
            Assert.Equal("ZO 1/F01 - KOWALSKI", p.Features["NrPartii"]);
            Assert.True((bool)p.Features["Rezerwowac"]);
            // Running the action again returns the same ZLECP rather than a new one.
            Assert.Same(zlecp, b.Akcja("Zlecenie", zo));

            var zo2 = b.Dokument("ZO", "MWG", b.Kontrahent("BRAMENO"));
            var p2 = b.Pozycja(zo2, wyrob, 40);
            p2.Features["ZlecajNaProdukcje"] = true;
            // A second line of the same product that is not flagged, so its 8 m2 stay out.
            b.Pozycja(zo2, wyrob, 8);
            b.Zatwierdz(zo2);
            // This makes an approved ZLECP with only the flagged 40 m2; on this product line
            // Rezerwowac is false, unlike on the service line above.
            b.Akcja("Generuj zlecenia produkcyjne", zo2);
            var w = new PozycjaZamInfoWorker { Pozycja = p2 };
            Assert.Equal(40, w.Zlecenie.Pozycje.Single().Ilosc.Value);
            Assert.False(w.Zlecenie.Bufor);
            Assert.False((bool)p2.Features["Rezerwowac"]);
            // Exactly one ZLECP besides the first exists, so neither repeated action added more.
            Assert.Equal(1, b.HM.DokHandlowe.WgDefinicja[zlecp.Definicja].Count(d => d != zlecp));
        }

        [Fact]
        public void Rozlicz_RozliczenieDoZleceniaZFolia_AlboDoZamowienia()
        {
            var b = new Baza();
            var obrobka = Obrobka(b);
            var folia = b.Towar("OP.FO.RAL", "mb");
            // 10 mb of film in MP, the warehouse the ZLECP uses.
            b.Przyjmij(folia, "MP", 10);
            new CfgDachyConfigExtender { Session = b.Login.ConfigSession }.UzywajZlecenProdukcyjnych = true;
            var zo = b.Dokument("ZO", "MWG", b.Kontrahent("KOWALSKI"));
            var p = b.Pozycja(zo, obrobka, 12);
            p.Features["ZlecajNaProdukcje"] = true;
            p.Features["Foliowac"] = true;
            b.Zatwierdz(zo);
            var zlecp = (DokumentHandlowy)b.Akcja("Zlecenie", zo);

            // Rozlicz after Zlecenie gives a ROZ in MP under the "Zlecenie" relation, with the 12
            // mb line.
            var roz = Assert.IsType<DokumentHandlowy>(b.Akcja("Rozlicz", zo));
            Assert.Equal("ROZ", roz.Definicja.Symbol);
            Assert.Equal("MP", roz.Magazyn.Symbol);
            Assert.Same(zlecp, roz.Nadrzędne["Zlecenie"].Dokument);
            var pr = roz.Pozycje.Single();
            Assert.Equal(12, pr.Ilosc.Value);
            // The Foliowac line gets a Folia element for the film with 10 mb, and the ROZ's
            // "Rozchód" child issues those 10 mb.
            var el = DachyExtModule.GetInstance(b.Session).RozDachElementy.WgPozycja[pr].Single();
            Assert.Equal(TypElementuRozliczenia.Folia, el.Typ);
            Assert.Same(folia, el.Towar);
            Assert.Equal(10, el.Ilosc.Value);
            Assert.Equal(10, roz.Podrzędne["Rozchód"].Dokument.Pozycje.Single().Ilosc.Value);

            var zo2 = b.Dokument("ZO", "MWG", b.Kontrahent("NOWAK"));
            b.Pozycja(zo2, b.Towar("AK.HAK", "szt"), 5);
            b.Zatwierdz(zo2);
            // An order with no production line is settled against the order itself, under
            // "Zamówienie", with its 5 pieces.
            var roz2 = (DokumentHandlowy)b.Akcja("Rozlicz", zo2);
            Assert.Same(zo2, roz2.Nadrzędne["Zamówienie"].Dokument);
            Assert.Equal(5, roz2.Pozycje.Single().Ilosc.Value);
        }

        [Fact]
        public void Rezerwuj_RezerwacjaNaZamowienieIMagazyn_DostawaZPWP()
        {
            var b = new Baza();
            var wyrob = b.Towar("BL.T18.0,50.RAL8017", "m2", TypTowaru.Wyrób);
            var stal = b.Towar("KR.1250.0,50.RAL8017", "kg", TypTowaru.Surowiec);
            var zo = b.Dokument("ZO", "MWG", b.Kontrahent("KOWALSKI"));
            var p = b.Pozycja(zo, wyrob, 30);
            var ps = b.Pozycja(zo, stal, 200);
            b.Zatwierdz(zo);
            // ZLECP in MP, ROZ and PWP into MWG; the PWP's first and last lines become the
            // reservations' deliveries below.
            var pwp = Podrzedny(b, Podrzedny(b, Podrzedny(b, zo, "ZLECP", "MP"), "ROZ"), "PWP", "MWG");
            // Rezerwuj is hidden until UzywajRezerwacji is switched on.
            Assert.DoesNotContain("Rezerwuj", Host.ActionsFor(b.Cx, zo));
            new CfgDachyConfigExtender { Session = b.Login.ConfigSession }.UzywajRezerwacji = true;

            var lista = Assert.IsType<ListaDokumentow>(b.Akcja("Rezerwuj", zo));
            // The product is reserved by an RTH in MH and the raw material by an RD in MWG, in
            // that order.
            Assert.Equal(new[] { "RTH MH", "RD MWG" }, lista.Dokumenty.Select(d => d.Definicja.Symbol + " " + d.Magazyn.Symbol));
            // PozycjaRezerwacja gives the reservation line for an order line: the RTH takes the
            // PWP's first line as its delivery, and the RD takes the last line with all 200 kg.
            var rth = new PozycjaZamInfoWorker { Pozycja = p }.PozycjaRezerwacja;
            Assert.Equal("RTH", rth.Dokument.Definicja.Symbol);
            Assert.Same(pwp.Pozycje.First(), rth.Dostawa);
            var rd = new PozycjaZamInfoWorker { Pozycja = ps }.PozycjaRezerwacja;
            Assert.Equal(200, rd.Ilosc.Value);
            Assert.Same(pwp.Pozycje.Last(), rd.Dostawa);
            // A second Rezerwuj returns the same documents rather than making more.
            var znowu = (ListaDokumentow)b.Akcja("Rezerwuj", zo);
            Assert.Equal(lista.Dokumenty, znowu.Dokumenty);
        }
    }
}
