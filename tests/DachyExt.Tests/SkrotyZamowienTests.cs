/*
 * Tests the order shortcut actions that b.Akcja runs on approved ZO and ZF orders, on their lines
 * and on delivery documents: WZ, Faktura, Paragon, Dowód dostawy, MM, Zatwierdź and Archiwum, plus
 * the static TworzWZNew2 and TworzWZ. Every test builds its own Baza, receives stock with
 * Przyjmij, approves an order, runs an action and then checks what comes back: the definition
 * symbol, the warehouse, the quantities, the relation links and the stock left afterwards. The ZO
 * helper makes a one-line approved order. The PWP helper drives ZLECP, ROZ and PWP through
 * IRelacjeService to put a product lot against an order. One test works with the static
 * PanelZamowienOperacjeWorker.nieUwzgledniajDostaw collection, removes its login from it in a
 * finally block and checks WZ behaviour again afterwards.
 */
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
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
        /// <summary>
        /// Builds a ZO in MWG with one line and approves it; with the default price of 30, four
        /// pieces give the 120 net value that the invoice test checks.
        /// </summary>
        private static DokumentHandlowy ZO(Baza b, Kontrahent k, Towar towar, double ilosc, double cena = 30)
        {
            var zo = b.Dokument("ZO", "MWG", k);
            b.Pozycja(zo, towar, ilosc, cena);
            b.Zatwierdz(zo);
            return zo;
        }

        /// <summary>
        /// Single throws unless the document has exactly one line, so this is used only where the
        /// test expects a single position.
        /// </summary>
        private static PozycjaDokHandlowego Poz(DokumentHandlowy d) => d.Pozycje.Single();

        /// <summary>A PWP in MH received for the order through ZLECP and ROZ, as production makes it.</summary>
        private static PozycjaDokHandlowego PWP(Baza b, DokumentHandlowy zo, double ilosc)
        {
            var rs = (IRelacjeService)b.Session.GetService(typeof(IRelacjeService));
            var zlecp = rs.NowyPodrzednyIndywidualny(new[] { zo }, "ZLECP", null, null);
            var roz = rs.NowyPodrzednyIndywidualny(zlecp, "ROZ", null, null);
            // The callback answers the warehouse prompt with MH, so the received lot lands where
            // the WZ tests issue from; Single expects the ROZ to yield one PWP.
            var pwp = rs.NowyPodrzednyIndywidualny(roz, "PWP", null, new HandlerSet { WybierzMagazynCallback = cx => b.Magazyn("MH") }).Single();
            // Overwrites the line quantity before approval, so the lot can be larger than the
            // order, as with 5 m2 received against a 2 m2 order.
            Poz(pwp).Ilosc = new Quantity(ilosc, "m2");
            b.Zatwierdz(pwp);
            return Poz(pwp);
        }

        [Fact]
        public void WZ_NaZatwierdzonymZO_WydajeZMHTylkoPozycjeNaStanie()
        {
            var b = new Baza();
            var k = b.Kontrahent("KOWALSKI");
            var rynna = b.Towar("RY.125", "szt");
            var hak = b.Towar("HAK.1", "szt");
            // Ten gutters cover the four ordered, but two hooks do not cover five, so the WZ is
            // expected to carry the gutter line alone.
            b.Przyjmij(rynna, "MH", 10);
            b.Przyjmij(hak, "MH", 2);
            var zo = b.Dokument("ZO", "MWG", k);
            b.Pozycja(zo, rynna, 4, 30);
            b.Pozycja(zo, hak, 5, 8);
            b.Zatwierdz(zo);

            // Here the action returns one document rather than a ListaDokumentow.
            var wz = (DokumentHandlowy)b.Akcja("WZ", zo);

            Assert.Equal("WZT", wz.Definicja.Symbol);
            Assert.Equal("MH", wz.Magazyn.Symbol);
            Assert.Equal(k, wz.Kontrahent);
            var poz = Poz(wz);
            Assert.Equal(rynna, poz.Towar);
            Assert.Equal(4, poz.Ilosc.Value);
            // The WZ line points back to the first order line through the "Zamówienie" relation.
            Assert.Equal(zo.Pozycje.First(), poz.Nadrzędne["Zamówienie"].Pozycja);
            b.Zatwierdz(wz);
            // Approval issues 4 of the 10 received, leaving 6 in MH.
            Assert.Equal(6, b.Stan(rynna, "MH").Value);
        }

        [Fact]
        public void WZ_NajpierwCofaRezerwacje()
        {
            var b = new Baza();
            // Reservations are switched on in the configuration session before any order is built.
            new CfgDachyConfigExtender { Session = b.Login.ConfigSession }.UzywajRezerwacji = true;
            var krag = b.Towar("KR.050", "kg", TypTowaru.Surowiec);
            b.Przyjmij(krag, "MWG", 100);
            var zo = ZO(b, b.Kontrahent("KOWALSKI"), krag, 60);
            // Rezerwuj returns a list even for one reservation; the RD is approved so that the WZ
            // has an approved reservation to undo.
            var rd = ((ListaDokumentow)b.Akcja("Rezerwuj", zo)).Dokumenty.Single();
            b.Zatwierdz(rd);

            var wz = (DokumentHandlowy)b.Akcja("WZ", zo);

            // A raw-material line issued from MWG gets WZW; the full 60 kg is issued, the order
            // line loses its "Rezerwacja" child and the RD itself is deleted.
            Assert.Equal("WZW", wz.Definicja.Symbol);
            Assert.Equal(60, Poz(wz).Ilosc.Value);
            Assert.Null(Poz(zo).Podrzędne["Rezerwacja"].Pozycja);
            Assert.DoesNotContain(rd, b.HM.DokHandlowe);
            // a line short of stock keeps its reservation
            var zo2 = ZO(b, zo.Kontrahent, krag, 150);
            b.Akcja("Rezerwuj", zo2);
            b.Akcja("WZ", zo2);
            Assert.NotNull(Poz(zo2).Podrzędne["Rezerwacja"].Pozycja);
        }

        [Fact]
        public void Faktura_ZatwierdzaWZIRobiFFDlaFirmyZZaliczka()
        {
            var b = new Baza();
            var k = b.Kontrahent("KOWALSKI");
            var rynna = b.Towar("RY.125", "szt");
            b.Przyjmij(rynna, "MH", 10);
            var zo = ZO(b, k, rynna, 4);
            var rs = (IRelacjeService)b.Session.GetService(typeof(IRelacjeService));
            // A ZAL made from the order before invoicing, which the FF is expected to link as its
            // "Faktura zaliczkowa" parent.
            var zal = rs.NowyPodrzednyIndywidualny(new[] { zo }, "ZAL", null, null).Single();

            // Faktura creates and approves a WZT from MH before billing it, so stock has already
            // dropped from 10 to 6 and the invoice line points at the WZ line through
            // "Magazynowy".
            var fv = (DokumentHandlowy)b.Akcja("Faktura", zo);

            Assert.Equal("FF", fv.Definicja.Symbol);
            Assert.Equal(k, fv.Kontrahent);
            var wz = fv.Nadrzędne["Magazynowy"].Dokument;
            Assert.Equal("WZT", wz.Definicja.Symbol);
            Assert.False(wz.Bufor);
            Assert.Equal(6, b.Stan(rynna, "MH").Value);
            var poz = Poz(fv);
            Assert.Equal(4, poz.Ilosc.Value);
            // 4 pieces at the helper's price of 30 give 120.
            Assert.Equal(120m, poz.WartoscCy.Value);
            Assert.Equal(Poz(wz), poz.Nadrzędne["Magazynowy"].Pozycja);
            Assert.Equal(zal, fv.Nadrzędne["Faktura zaliczkowa"].Dokument);
        }

        [Theory]
        [InlineData(StatusPodmiotu.Finalny, RodzajPodmiotu.Krajowy, "Faktura", "FV")]
        [InlineData(StatusPodmiotu.Finalny, RodzajPodmiotu.Krajowy, "Paragon", "PAR")]
        [InlineData(StatusPodmiotu.Firma, RodzajPodmiotu.WspolnotaEuropejska, "Faktura", "WDT")]
        public void Faktura_DefinicjaWgKontrahenta(StatusPodmiotu status, RodzajPodmiotu rodzaj, string akcja, string symbol)
        {
            var b = new Baza();
            var k = b.Kontrahent("KLIENT", status);
            // The kind is set after creation because the Kontrahent helper here takes only the
            // status.
            k.RodzajPodmiotu = rodzaj;
            var rynna = b.Towar("RY.125", "szt");
            b.Przyjmij(rynna, "MH", 10);
            var zo = ZO(b, k, rynna, 4);

            // The action runs on the order line rather than the document and still bills all 4
            // pieces, with the definition chosen from the customer's status and kind.
            var fv = (DokumentHandlowy)b.Akcja(akcja, Poz(zo));

            Assert.Equal(symbol, fv.Definicja.Symbol);
            Assert.Equal(4, Poz(fv).Ilosc.Value);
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

            // p1 and p3 belong to different contractors, so two DD documents come back, one for
            // each.
            var dd = ((ListaDokumentow)b.Akcja("Dowód dostawy", p1, p3)).Dokumenty;
            // The second call repeats p1 and p3 and adds p2; lines that already have a DD return
            // their existing documents and only p2 gets a new one.
            var ponownie = ((ListaDokumentow)b.Akcja("Dowód dostawy", p1, p2, p3)).Dokumenty;

            Assert.Equal(new[] { "DD", "DD" }, dd.Select(d => d.Definicja.Symbol));
            Assert.Equal(new[] { k1, k2 }, dd.Select(d => d.Kontrahent));
            // Checked after the second call: p2, though it has the same contractor as p1, went
            // into a third DD, and the first still holds only the 1-piece line.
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
            b.Przyjmij(rynna, "MH", 10);
            var zf = b.Dokument("ZF", "F01", filia);
            b.Pozycja(zf, rynna, 3, 30);
            b.Zatwierdz(zf);
            // Approving a ZF makes a ZO for the central site, reached through "Zamówienie
            // centrali"; that ZO is approved before MM runs on it.
            var zo = zf.Podrzędne["Zamówienie centrali"].Dokument;
            b.Zatwierdz(zo);

            // MM returns a list; here it holds one document moving goods from MH to F01.
            var mm = ((ListaDokumentow)b.Akcja("MM", zo)).Dokumenty.Single();

            Assert.Equal("MM", mm.Definicja.Symbol);
            Assert.Equal("MH", mm.Magazyn.Symbol);
            Assert.Equal("F01", mm.MagazynDo.Symbol);
            // The MM comes back approved and already has its "Przyjęcie MM" child in F01, so stock
            // moves at once: F01 gets 3 and MH keeps 7 of 10.
            Assert.False(mm.Bufor);
            Assert.Equal(Poz(zo), Poz(mm).Nadrzędne["Zamówienie"].Pozycja);
            var mmp = mm.Podrzędne["Przyjęcie MM"].Dokument;
            Assert.Equal("F01", mmp.Magazyn.Symbol);
            Assert.Equal(3, b.Stan(rynna, "F01").Value);
            Assert.Equal(7, b.Stan(rynna, "MH").Value);
            var wzf = (DokumentHandlowy)b.Akcja("WZ", Poz(zf));
            // A WZ on the branch order line then takes its lot from the MMP line received for it.
            Assert.Equal(Poz(mmp), Poz(wzf).Dostawa);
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

            // Zatwierdź on the lines approves the whole ZO.
            b.Akcja("Zatwierdź", p1, p2);
            // Archiwum on one line marks only that line's "Archiwalna" feature.
            b.Akcja("Archiwum", p2);

            Assert.Equal(StanDokumentuHandlowego.Zatwierdzony, zo.Stan);
            Assert.False((bool)p1.Features["Archiwalna"]);
            Assert.True((bool)p2.Features["Archiwalna"]);
            // An FV in buffer with no lines and no order; the test only needs the action to run
            // without throwing.
            b.Akcja("Archiwum", b.Dokument("FV", "MWG", k));
            var dd = (DokumentHandlowy)b.Akcja("Dowód dostawy", zo);
            b.Pozycja(dd, rynna, 5); // a line entered by hand, with no order position
            // Archiving a DD made from the order also archives the order lines behind it, so p1
            // becomes archival, and the extra hand-made line does not stop this.
            b.Akcja("Archiwum", dd);
            Assert.True((bool)p1.Features["Archiwalna"]);
        }

        [Fact]
        public void WZ_DefinicjaWgMagazynuRozchodu()
        {
            var b = new Baza();
            var k = b.Kontrahent("KOWALSKI");
            var krag = b.Towar("KR.050", "kg", TypTowaru.Surowiec);
            var odpad = b.Towar("ODPAD.STAL", "kg");
            var rynna = b.Towar("RY.125", "szt");
            b.Przyjmij(krag, "MWG", 100);
            b.Przyjmij(odpad, "ODPAD", 50);
            b.Przyjmij(rynna, "MH", 5);
            b.Przyjmij(rynna, "F01", 5);
            var zo = b.Dokument("ZO", "MWG", k);
            b.Pozycja(zo, krag, 100);
            b.Pozycja(zo, odpad, 10);
            b.Pozycja(zo, rynna, 5);
            b.Zatwierdz(zo);
            var zf = b.Dokument("ZF", "F01", k);
            b.Pozycja(zf, rynna, 2);
            b.Zatwierdz(zf);

            // WZ on all three lines splits them by issuing warehouse: raw material from MWG gets
            // WZW, the scrap item from ODPAD gets WZO and the gutter from MH gets WZT, in line
            // order.
            var wz = ((ListaDokumentow)b.Akcja("WZ", zo.Pozycje.ToArray())).Dokumenty;
            // The ZF is in F01, so its WZ is a WZF from F01, while the ZO's gutter line still came
            // from MH although F01 also holds gutters.
            var wzf = (DokumentHandlowy)b.Akcja("WZ", Poz(zf));

            Assert.Equal(new[] { "WZW MWG", "WZO ODPAD", "WZT MH" }, wz.Select(d => d.Definicja.Symbol + " " + d.Magazyn.Symbol));
            Assert.Equal(new[] { 100.0, 10, 5 }, wz.Select(d => Poz(d).Ilosc.Value));
            Assert.Equal("WZF F01", wzf.Definicja.Symbol + " " + wzf.Magazyn.Symbol);
            Assert.Equal(Poz(zf), Poz(wzf).Nadrzędne["Zamówienie"].Pozycja);
        }

        [Fact]
        public void Skroty_WidoczneWgStanuKontrahentaIZamowieniaFilii()
        {
            var b = new Baza();
            var firma = b.Kontrahent("FIRMA");
            var osoba = b.Kontrahent("OSOBA", StatusPodmiotu.Finalny);
            var rynna = b.Towar("RY.125", "szt");
            var bufor = b.Dokument("ZO", "MWG", firma);
            b.Pozycja(bufor, rynna, 1);
            var zoFirmy = ZO(b, firma, rynna, 1);
            var zoOsoby = ZO(b, osoba, rynna, 1);
            var zf = b.Dokument("ZF", "F01", firma);
            b.Pozycja(zf, rynna, 1);
            b.Zatwierdz(zf);
            var zoFilii = zf.Podrzędne["Zamówienie centrali"].Dokument;
            b.Zatwierdz(zoFilii);

            // Intersect keeps the order of the ActionsFor sequence, so the expected arrays follow
            // the host's listing order, not the order of this filter.
            string[] Akcje(DokumentHandlowy d) => Host.ActionsFor(b.Cx, d).Intersect(new[] { "Faktura", "Paragon", "WZ", "Dowód dostawy", "MM" }).ToArray();
            // An order still in buffer offers none of the five actions.
            Assert.Empty(Akcje(bufor));
            Assert.Equal(new[] { "Faktura", "Dowód dostawy", "WZ" }, Akcje(zoFirmy));
            // Only the final customer's order also offers Paragon.
            Assert.Equal(new[] { "Faktura", "Paragon", "Dowód dostawy", "WZ" }, Akcje(zoOsoby));
            // An order made from a ZF offers MM and not Faktura.
            Assert.Equal(new[] { "Dowód dostawy", "WZ", "MM" }, Akcje(zoFilii));
            var ddOsoby = (DokumentHandlowy)b.Akcja("Dowód dostawy", zoOsoby);
            b.Zatwierdz(ddOsoby);
            // A DD made from the order drops Dowód dostawy but keeps both invoicing actions and
            // WZ.
            Assert.Equal(new[] { "Faktura", "Paragon", "WZ" }, Akcje(ddOsoby));
            var ddReczny = b.Dokument("DD", "MWG", osoba); // entered by hand, without an order
            b.Pozycja(ddReczny, rynna, 1);
            b.Zatwierdz(ddReczny);
            // A DD entered without an order offers only WZ.
            Assert.Equal(new[] { "WZ" }, Akcje(ddReczny));
            // With no order lines behind it, WZ returns an empty list.
            Assert.Empty(((ListaDokumentow)b.Akcja("WZ", ddReczny)).Dokumenty);
        }

        [Fact]
        public void WydanieWyrobu_BierzePartieZamowieniaArchiwalnegoLubWydanego_ANieInnegoZywego()
        {
            var b = new Baza();
            var k1 = b.Kontrahent("KOWALSKI");
            var k2 = b.Kontrahent("NOWAK");
            var blacha = b.Towar("BL.T18", "m2", TypTowaru.Wyrób);
            var zoB = ZO(b, k2, blacha, 2);
            // Product lots go to MH: 5 m2 for zoB, which ordered 2, and 5 m2 for zoA, which
            // ordered 4; zoC gets no lot, so MH holds 10.
            var pwpB = PWP(b, zoB, 5);
            var zoA = ZO(b, k1, blacha, 4);
            var pwpA = PWP(b, zoA, 5);
            var zoC = ZO(b, k1, blacha, 3);
            // Reads the stock movements of the WZ line and returns the receipt lines they came
            // from, which are the lots the issue used.
            PozycjaDokHandlowego[] Partie(DokumentHandlowy wz) =>
                MagazynyModule.GetInstance(b.Session).Obroty.Where(o => o.Pozycja == Poz(wz)).Select(o => o.Przychod.Pozycja).ToArray();
            try
            {
                // After WylaczDostawy on zoA's line, the WZ for zoA has no preset lot, which shows
                // as a null Dostawa.
                b.Akcja("WylaczDostawy", Poz(zoA));
                var wzA = (DokumentHandlowy)b.Akcja("WZ", zoA);
                var wzC = (DokumentHandlowy)b.Akcja("WZ", zoC);
                Assert.Null(Poz(wzA).Dostawa);
                b.Zatwierdz(wzA);
                // Approval still takes zoA's own lot.
                Assert.Equal(new[] { pwpA }, Partie(wzA));
                // zoC needs 3 m2, pwpA has 1 m2 left and pwpB belongs to zoB, which is still live,
                // so approval throws and the WZ stays in buffer.
                Assert.Throws<InvalidOperationException>(() => b.Zatwierdz(wzC));
                Assert.True(wzC.Bufor);
                // 10 received minus the 4 issued on wzA.
                Assert.Equal(6, b.Stan(blacha, "MH").Value);

                // Once zoB's line is archived, the same WZ approves and takes all 3 m2 from pwpB.
                b.Akcja("Archiwum", Poz(zoB));
                b.Zatwierdz(wzC);
                Assert.Equal(new[] { pwpB }, Partie(wzC));

                // lots received in a branch by MM: the WZF for a branch order takes the MMP moved for it, not one of another open ZF
                var blachaF = b.Towar("BL.T35", "m2", TypTowaru.Wyrób);
                b.Przyjmij(blachaF, "MH", 10);
                // Two ZFs of 2 and 3 m2 are each approved, their central ZO is approved and moved
                // to F01 by MM, leaving two MMP lots in the branch.
                var zf = new[] { 2.0, 3 }.Select(ilosc =>
                {
                    var d = b.Dokument("ZF", "F01", b.Kontrahent("FILIA1"));
                    b.Pozycja(d, blachaF, ilosc, 30);
                    b.Zatwierdz(d);
                    b.Zatwierdz(d.Podrzędne["Zamówienie centrali"].Dokument);
                    b.Akcja("MM", d.Podrzędne["Zamówienie centrali"].Dokument);
                    return d;
                }).ToArray();
                // The MMP line reached from the second ZF through its central ZO, the
                // "Przesunięcie" document and its "Przyjęcie MM".
                var mmpB = Poz(zf[1].Podrzędne["Zamówienie centrali"].Dokument.Podrzędne["Przesunięcie"].Dokument.Podrzędne["Przyjęcie MM"].Dokument);
                var wzf = (DokumentHandlowy)b.Akcja("WZ", Poz(zf[1]));
                b.Zatwierdz(wzf);
                // The WZF uses only that lot, not the 2 m2 moved for the other ZF.
                Assert.Equal(new[] { mmpB }, Partie(wzf));
                Assert.Equal(3, Poz(wzf).Ilosc.Value);

                // another user's login: the WZ still takes the order's PWP lot
                var b2 = new Baza();
                var zoD = ZO(b2, b2.Kontrahent("NOWAK"), b2.Towar("BL.T18", "m2", TypTowaru.Wyrób), 2);
                var pwpD = PWP(b2, zoD, 5);
                // A fresh Baza has its own login, which is not in the static collection, so its WZ
                // presets the order's PWP line as Dostawa.
                Assert.Equal(pwpD, Poz((DokumentHandlowy)b2.Akcja("WZ", zoD)).Dostawa);
            }
            finally
            {
                // Runs even when an assert fails, so the static collection does not keep this
                // login for later tests.
                PanelZamowienOperacjeWorker.nieUwzgledniajDostaw.Remove(b.Login);
            }
            var wzB = (DokumentHandlowy)b.Akcja("WZ", zoB);
            // With the login removed, a WZ for zoB presets pwpB again.
            Assert.Equal(pwpB, Poz(wzB).Dostawa);
        }

        [Fact]
        public void TworzWZNew2_PrzezRelacjeTylkoDostepne()
        {
            var b = new Baza();
            var k = b.Kontrahent("KOWALSKI");
            var rynna = b.Towar("RY.125", "szt");
            var hak = b.Towar("HAK.1", "szt");
            b.Przyjmij(rynna, "MH", 10);
            var zo = b.Dokument("ZO", "MWG", k);
            var p1 = b.Pozycja(zo, rynna, 4, 30);
            b.Pozycja(zo, hak, 5, 8);
            b.Zatwierdz(zo);

            // Called directly with both lines; the hook has no stock, so only the gutter line
            // produces a document and Single holds.
            var wz = PanelZamowienOperacjeWorker.TworzWZNew2(zo.Pozycje.ToArray()).Dokumenty.Single();

            Assert.Equal("WZT MH", wz.Definicja.Symbol + " " + wz.Magazyn.Symbol);
            Assert.Equal(p1, Poz(wz).Nadrzędne["Zamówienie"].Pozycja);
            Assert.Equal(4, Poz(wz).Ilosc.Value);
        }

        [Fact]
        public void TworzWZ_ZRezerwacji()
        {
            var b = new Baza();
            new CfgDachyConfigExtender { Session = b.Login.ConfigSession }.UzywajRezerwacji = true;
            var k = b.Kontrahent("KOWALSKI");
            var krag = b.Towar("KR.050", "kg", TypTowaru.Surowiec);
            var rynna = b.Towar("RY.125", "szt");
            b.Przyjmij(krag, "MWG", 100);
            b.Przyjmij(rynna, "MH", 10);
            var zo = b.Dokument("ZO", "MWG", k);
            var pozycje = new[] { b.Pozycja(zo, krag, 60, 30), b.Pozycja(zo, rynna, 4, 20) };
            b.Zatwierdz(zo);

            var wz = PanelZamowienOperacjeWorker.TworzWZ(pozycje).Dokumenty;

            // With reservations on, each WZ line hangs under a reservation line: an RD for the raw
            // material in MWG and an RTH for the gutter in MH, both in documents of the "WZ 2"
            // definition.
            Assert.Equal(new[] { "WZ 2 MWG RD 60", "WZ 2 MH RTH 4" }, wz.Select(d => d.Definicja.Symbol + " " + d.Magazyn.Symbol + " "
                + Poz(d).Nadrzędne["Rezerwacja"].Pozycja.Dokument.Definicja.Symbol + " " + Poz(d).Ilosc.Value));
            // Each reservation line links back to the order line it came from, in the order the
            // lines were passed.
            Assert.Equal(pozycje, wz.Select(d => Poz(d).Nadrzędne["Rezerwacja"].Pozycja.Nadrzędne["Zamówienie"].Pozycja));
            Assert.All(wz, d => Assert.Equal(k, d.Kontrahent));
        }
    }
}
