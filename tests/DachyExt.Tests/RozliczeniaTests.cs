/*
 * Tests the production settlement (ROZ) flow from start to finish. Each test builds a Produkcja
 * fixture with a coil delivery in MP and an approved order. It then drives the settlement form and
 * the host actions, and asserts quantities, values and child documents. The assembly attributes
 * register Odmowa as an extra document service. Once Host.Load runs, Odmowa refuses a chosen
 * delete or approval through its static fields, which tests set and then reset. The helpers follow
 * the order the code needs: generate production orders, settle, point coils, add waste,
 * recalculate, approve, and then reverse or correct.
 */
using System;
using System.IO;
using System.Linq;
using DachyDBExt;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;
using Xunit;

[assembly: Service(typeof(IKasowanieDokumentuHandlowego), typeof(DachyExt.Tests.Odmowa))]
[assembly: Service(typeof(IZmianaDokumentuHandlowego), typeof(DachyExt.Tests.Odmowa))]

namespace DachyExt.Tests
{
    /// <summary>Another service that refuses a delete of a document (after DachyExt's has seen it), or approving documents
    /// of a definition (a closed period), which stops the change.</summary>
    class Odmowa : IKasowanieDokumentuHandlowego, IZmianaDokumentuHandlowego
    {
        /// <summary>
        /// Static, so every test in the process shares it. Only a delete of this exact document
        /// instance throws, and tests set it back to null after the refused call.
        /// </summary>
        public static DokumentHandlowy Odmow;
        /// <summary>
        /// Definition symbol whose approval is refused. When it is null, no symbol matches and
        /// approvals go ahead.
        /// </summary>
        public static string OdmowZatwierdzenia;
        public void KasujDokument(KasowanieDokumentuHandlowegoArgs args) { if (args.Dokument == Odmow) throw new InvalidOperationException("Odmowa"); }
        public void DokumentSkasowany(KasowanieDokumentuHandlowegoArgs args) { }
        public void KasujPozycje(KasowaniePozycjiDokumentuArgs args) { }
        public void PozycjaSkasowana(KasowaniePozycjiDokumentuArgs args) { }
        public void ZmianaStanu(ZmianaStanuDokumentuHandlowegoArgs args)
        {
            // Only the check before the change, and only a move to Zatwierdzony, is refused, so a
            // return to Bufor still goes through.
            if (args.PrzedZmianą && args.NowyStan == StanDokumentuHandlowego.Zatwierdzony && args.Dokument.Definicja.Symbol == OdmowZatwierdzenia)
                throw new InvalidOperationException("Okres zamknięty");
        }
        public void ZmianaWartości(ZmianaDokumentuHandlowegoArgs args) { }
        public void ZmianaPozycji(ZmianaPozycjiDokumentuArgs args) { }
        public void WyliczenieCenyPozycji(WyliczenieCenyPozycjiDokumentuArgs args) { }
        public void ZmianaPłatności(ZmianaDokumentuHandlowegoArgs args) { }
        public void Zatwierdzanie(ZmianaDokumentuHandlowegoArgs args) { }
        public void Zatwierdzony(ZmianaDokumentuHandlowegoArgs args) { }
    }

    public class RozliczeniaTests
    {
        /// <summary>A coil of 1000 kg at 5 PLN/kg (4 kg/mb) in MP; an approved ZO for 100 mb at 30 PLN of a product of 4 kg/mb.</summary>
        private sealed class Produkcja
        {
            /// <summary>
            /// Each fixture owns its own Baza, so tests share no documents; they share only the
            /// static Odmowa fields.
            /// </summary>
            public readonly Baza B = new Baza();
            public readonly Towar Krag, Wyrob;
            public readonly PozycjaDokHandlowego Dostawa, PozZO;
            public readonly DokumentHandlowy ZO;

            public Produkcja(string kod = "BL.T18", TypTowaru typ = TypTowaru.Wyrób, string klient = "KOWALSKI")
            {
                Krag = B.Towar("KR.7016.05", "kg");
                // The width feeds the coil card number, so 1250 becomes the _KR_1250 suffix
                // asserted in the form test.
                Krag.Features["Szerokość"] = "1250";
                Dostawa = Przyjmij(Krag, 1000, 5);
                Dostawa.Features["MbKg"] = 4.0;
                Wyrob = B.Towar(kod, "mb", typ);
                new DachyKartotekaWorker { Towar = Wyrob }.Asortyment = "Blachy";
                // The product weighs 4 kg per mb, so the 100 mb position has a 400 kg coil norm.
                Wyrob.MasaNetto = new Amount(4.0, "kg");
                ZO = B.Dokument("ZO", "MWG", B.Kontrahent(klient));
                PozZO = B.Pozycja(ZO, Wyrob, 100, 30);
                // Every position meant to get a production order sets this flag; the extra
                // positions in later tests do the same.
                PozZO.Features["ZlecajNaProdukcje"] = true;
                // Approval comes last, so the position, its flags and the customer are in place
                // before any order action runs.
                B.Zatwierdz(ZO);
            }

            /// <summary>
            /// Receives into MP, the warehouse whose coils the pick list offers and whose stock the
            /// tests check.
            /// </summary>
            public PozycjaDokHandlowego Przyjmij(Towar t, double ilosc, double cena) => B.Przyjmij(t, "MP", ilosc, cena);

            /// <summary>ZLECP and ROZ by the order's shortcuts; the settlement form on the ROZ's first position.</summary>
            public RozliczenieExtender Rozlicz()
            {
                // Production orders must exist before the Rozlicz shortcut runs; that shortcut
                // returns the new ROZ.
                B.Akcja("Generuj zlecenia produkcyjne", ZO);
                return Formularz((DokumentHandlowy)B.Akcja("Rozlicz", ZO));
            }

            public RozliczenieExtender Formularz(DokumentHandlowy roz)
            {
                var cx = B.Cx;
                // The ROZ goes into the context so that the extender built from this context works
                // on that document.
                cx.Set(roz);
                // The first position is selected because every helper acts on WybranaPozycja.
                return new RozliczenieExtender(cx) { WybranaPozycja = roz.Pozycje.First() };
            }

            /// <summary>The form points the coil on a new raw-material element.</summary>
            public RozDachElem WskazKrag(RozliczenieExtender f)
            {
                // The raw-material list is read first, as the form test does before it adds an
                // element.
                _ = f.PozycjeSurowcow;
                // Clearing the selection makes the coil pick create a new element, which becomes
                // the selection and is returned.
                f.WybranaPozycjaRozliczenia = null;
                // Single() fails the test unless the pick list holds exactly one coil.
                f.WskazKrag = ((KartaKregu[])f.GetListWskazKrag()).Single();
                return f.WybranaPozycjaRozliczenia;
            }

            /// <summary>A waste element typed into the form's waste list.</summary>
            public RozDachElem Odpad(RozliczenieExtender f, double kg, decimal cena)
            {
                // The waste list is read first, in the same way as the raw-material list before a
                // coil element.
                _ = f.PozycjeOdpadow;
                var el = new RozDachElem(f.WybranaPozycja);
                // The row joins the module table before its fields are set, so it is attached to
                // the session when Towar, Cena and Ilosc change.
                DachyExtModule.GetInstance(B.Session).RozDachElementy.AddRow(el);
                // Reuses the scrap product if an earlier call created it, so several waste
                // elements share one product.
                el.Towar = TowaryModule.GetInstance(B.Session).Towary.WgKodu["ODPAD.ZLOM"] ?? B.Towar("ODPAD.ZLOM", "kg");
                el.Cena = new Currency(cena);
                el.Ilosc = new Quantity(kg, "kg");
                return el;
            }

            public void Stan(DokumentHandlowy d, StanDokumentuHandlowego stan) => B.Stan(d, stan);

            /// <summary>
            /// Percent values act as fractions. 0.10 makes KR 10% of the material cost, and 0.20
            /// makes KW 20% of material plus labour, as the recalculation test traces.
            /// </summary>
            public void Wspolczynniki(decimal robocizna, decimal wydzialowe)
            {
                var cfg = new CfgDachyConfigExtender { Session = B.Session };
                cfg.WspRobocizna = new Percent(robocizna);
                cfg.WspKosztyWydzialowe = new Percent(wydzialowe);
            }

            /// <summary>
            /// Returns the child linked under the named relation, such as Rozchód for the RWP or
            /// Przyjęcie for the PWP.
            /// </summary>
            public DokumentHandlowy Dziecko(DokumentHandlowy d, string relacja) => d.Podrzędne[relacja].Dokument;
        }

        [Fact]
        public void RozliczDokument_NaZatwierdzonymZamowieniu_TworzyROZ_APotemDajeKomunikat()
        {
            var p = new Produkcja();

            // The action is looked up by this exact string; it makes the ROZ straight from the
            // order, without production orders.
            var roz = (DokumentHandlowy)p.B.Akcja("Rozlicz Dokuemnt", p.ZO);

            Assert.Equal("ROZ", roz.Definicja.Symbol);
            var poz = roz.Pozycje.Single();
            Assert.Same(p.PozZO, poz.Nadrzędne["Zamówienie"].Pozycja);
            Assert.Equal(new Quantity(100, "mb"), poz.Ilosc);
            // Once the order is settled, the action is no longer offered, and the function returns
            // a message instead of a second ROZ.
            Assert.DoesNotContain("Rozlicz Dokuemnt", Host.ActionsFor(p.B.Cx, p.ZO));
            Assert.Equal("Brak możliwości rozliczenia tego dokumentu", new FunkcjaRozlicz { Dokument = p.ZO }.RozliczDokument());
        }

        [Fact]
        public void Formularz_WskazanieKregu_SumyKolory_UzgodnienieIlosciWyrobu_KartaKregu_WartosciSprzedazy()
        {
            var p = new Produkcja();
            var f = p.Rozlicz();
            var poz = f.WybranaPozycja;
            // One worker is created for the position, and its sums are reread after each change.
            var w = new PozycjaRozliczeniaWorker { Pozycja = poz };
            _ = f.PozycjeSurowcow;
            var e1 = new RozDachElem(poz);
            DachyExtModule.GetInstance(p.B.Session).RozDachElementy.AddRow(e1);
            // Setting 50 mb before the pick gives the element 50 × 4 = 200 kg, worth 200 × 5 =
            // 1000.
            e1.IloscMBEdit = new Quantity(50, "mb");
            f.WybranaPozycjaRozliczenia = e1;

            // Assigning the only card fills the selected element's delivery and adds a 200 kg line
            // to the RWP.
            f.WskazKrag = ((KartaKregu[])f.GetListWskazKrag()).Single();

            Assert.Same(p.Dostawa, e1.Dostawa);
            Assert.Equal(new Quantity(200, "kg"), e1.Ilosc);
            // As the only element, it carries the position's whole 100 mb of product.
            Assert.Equal(new Quantity(100, "mb"), e1.IloscWyrobu);
            Assert.Equal(1000m, e1.Wartosc.Value);
            Assert.Equal(KierunekPartii.Rozchód, e1.KierunekMagazynu);
            Assert.Equal("RWP", e1.RealizacjaPozycja.Dokument.Definicja.Symbol);
            Assert.Equal(new Quantity(200, "kg"), e1.RealizacjaPozycja.Ilosc);
            Assert.Equal(new Quantity(200, "kg"), w.MasaSurowca);
            Assert.Equal(new Quantity(400, "kg"), w.IloscNorma);
            // 200 kg is below the 100 × 4 = 400 kg norm, which is shown in blue.
            Assert.Equal("Blue", w.GetAppearanceMasaSurowca().ForeColor);
            Assert.Equal(new Quantity(100, "mb"), w.IloscMB);

            // A second pick takes the full 400 kg norm. Both elements now claim 100 mb, so 100 −
            // 200 = −100 mb remain, shown in red.
            var e2 = p.WskazKrag(f);
            Assert.Equal(new Quantity(400, "kg"), e2.Ilosc);
            Assert.Equal(new Quantity(-100, "mb"), w.PozostalaIloscWyrobu);
            Assert.Equal("Red", w.GetAppearanceSurowceIloscWyrobu().BackColor);
            Assert.True(f.IsVisibleUzgodnijIloscWyrobu);

            // Rebalancing cuts e1 to its 50 mb, leaving 50 for e2 so the total is 100. The 600 kg
            // mass exceeds the 400 kg norm, so there is no shortage and the mass turns red.
            f.UzgodnijIloscWyrobu();

            Assert.Equal(new Quantity(50, "mb"), e1.IloscWyrobu);
            Assert.Equal(new Quantity(100, "mb"), w.SurowceIloscWyrobu);
            Assert.Equal(new Quantity(0, "kg"), w.IloscBrakujacaNorma);
            Assert.Equal("Green", w.GetAppearanceSurowceIloscWyrobu().ForeColor);
            Assert.Equal("Red", w.GetAppearanceMasaSurowca().ForeColor);
            var karta = f.PokazKarteKregu();
            Assert.Equal("0001_" + Date.Today.Year % 100 + "_KR_1250", karta.Numer);
            Assert.Equal(new Quantity(400, "kg"), karta.Stan); // 1000 kg less the 600 kg the RWP in Bufor holds
            var ew = new RozDachElemWorker { Elem = e2 };
            // Sale value 50 mb × 30 = 1500, against e2's cost of 400 kg × 5 = 2000, gives a −500
            // margin.
            Assert.Equal(30m, ew.CenaSprzedazy.Value);
            Assert.Equal(1500m, ew.WartoscSprzedazy.Value);
            Assert.Equal(-500m, ew.Marza.Value);

            // Clearing the delivery detaches the coil from the selected element, e2, and empties
            // the form's coil field.
            f.WyczyscDostawe();

            Assert.Null(e2.Dostawa);
            Assert.Null(f.WskazKrag);
        }

        [Fact]
        public void Formularz_FoliaWgStanu_FilcDlaAntykondensatu_DodajZlecenie_ListaZlecen()
        {
            var p = new Produkcja();
            // The product has a colour, and the RAL foil is the one asserted, although the matte
            // foil has more stock.
            p.Wyrob.Features["Kolor"] = "RAL7016";
            var ral = p.B.Towar(RozliczenieExtender.FO_RAL, "mb");
            var mat = p.B.Towar(RozliczenieExtender.FO_MAT, "mb");
            var filc = p.B.Towar(RozliczenieExtender.FO_FILC, "mb");
            p.Przyjmij(ral, 60, 0.5);
            p.Przyjmij(mat, 500, 0.5);
            p.Przyjmij(filc, 500, 0.8);
            // Only the first order's position is foiled; the second order's position asks for
            // antycondensate felt instead.
            p.PozZO.Features["Foliowac"] = true;
            var zo2 = p.B.Dokument("ZO", "MWG", p.B.Kontrahent("NOWAK"));
            var poz2 = p.B.Pozycja(zo2, p.Wyrob, 80, 30);
            poz2.Features["ZlecajNaProdukcje"] = true;
            poz2.Features["Antykondensat"] = true;
            p.B.Zatwierdz(zo2);
            p.B.Akcja("Generuj zlecenia produkcyjne", zo2);

            var f = p.Rozlicz();

            // Only 60 mb of RAL foil is in stock, so the element takes 60 mb instead of the
            // position's 100, and its RWP line matches.
            var folia = new PozycjaRozliczeniaWorker { Pozycja = f.WybranaPozycja }.PozycjeFolii.Rows.Cast<RozDachElem>().Single();
            Assert.Same(ral, folia.Towar);
            Assert.Equal(new Quantity(60, "mb"), folia.Ilosc);
            Assert.Equal(60, folia.RealizacjaPozycja.Ilosc.Value);
            var zlecenia = ((View)f.GetListZlecenie()).Rows.ToList();
            // The production orders of both orders are offered.
            Assert.Equal(2, zlecenia.Count);

            f.Zlecenie = zo2.Podrzędne["Zlecenie"].Dokument;
            // Adding the production order appends an 80 mb position to the ROZ and clears the
            // choice. The chain Zlecenie then Zamówienie leads back to the second order's
            // position.
            f.DodajZlecenie();

            Assert.Null(f.Zlecenie);
            var nowa = f.Dokument.Pozycje.Single(x => x.Ilosc.Value == 80);
            Assert.Same(poz2, nowa.Nadrzędne["Zlecenie"].Pozycja.Nadrzędne["Zamówienie"].Pozycja);
            var filcEl = new PozycjaRozliczeniaWorker { Pozycja = nowa }.PozycjeFolii.Rows.Cast<RozDachElem>().Single();
            Assert.Same(filc, filcEl.Towar);
            // The felt covers the whole 80 mb, because 500 mb is in stock.
            Assert.Equal(new Quantity(80, "mb"), filcEl.Ilosc);
        }

        [Fact]
        public void WyborKregu_DlaKilkuPozycji_DzieliMaseNaElementy_IloscPonadStanToBlad()
        {
            var p = new Produkcja();
            // Adds a second 50 mb position to the same order, so the ROZ gets positions of 100 and
            // 50 mb.
            var poz2 = p.B.Pozycja(p.ZO, p.Wyrob, 50, 30);
            poz2.Features["ZlecajNaProdukcje"] = true;
            var f = p.Rozlicz();
            f.ZaznaczonePozycje = f.Dokument.Pozycje.ToArray();
            _ = f.PozycjeSurowcow;
            var wybor = f.WskazKragLista();
            // The norm covers all marked positions: (100 + 50) × 4 = 600 kg.
            Assert.Equal(new Quantity(600, "kg"), wybor.MasaNorma);
            Assert.Single(wybor.Kregi);
            // Committing with no coil marked fails.
            Assert.Equal("Nie wskazano kręgu", Assert.Throws<Exception>(() => wybor.OnCommitting(p.B.Cx)).Message);

            // The delivery ID padded to 11 digits is entered as a code. The matching coil is
            // marked, and the used quantity defaults to the 600 kg norm.
            var info = (string)wybor.Enter(p.B.Cx, p.Dostawa.ID.ToString().PadLeft(11, '0'), 1);

            Assert.StartsWith("Zaznaczono: KR.7016.05", info);
            Assert.Equal(new Quantity(600, "kg"), wybor.IloscUzyta);
            // 1000.5 kg exceeds the 1000 kg in stock and is refused; exactly 1000 is allowed.
            var blad = Assert.Throws<Exception>(() => wybor.IloscUzyta = new Quantity(1000.5, "kg"));
            Assert.Contains("przekracza stan", blad.Message);
            wybor.IloscUzyta = new Quantity(1000, "kg");
            wybor.OnCommitting(p.B.Cx);
            var el = f.Dokument.Pozycje.Select(x => new PozycjaRozliczeniaWorker { Pozycja = x }.PozycjeSurowcow.Rows.Cast<RozDachElem>().Single()).ToList();
            // The 1000 kg is split in about the 2:1 ratio of the product quantities, 670 and 330,
            // which sum to the full amount. Both elements point at the same delivery.
            Assert.Equal(new[] { 670.0, 330.0 }, el.Select(e => e.Ilosc.Value));
            Assert.Equal(new[] { 100.0, 50.0 }, el.Select(e => e.IloscWyrobu.Value));
            Assert.All(el, e => Assert.Same(p.Dostawa, e.Dostawa));

            // The coil list action on the coil product accepts the plain, unpadded ID and returns
            // the card for that delivery.
            var lista = (WybierzKragRozliczenie)p.B.Akcja("Lista Kręgów", p.Krag);
            var karta = (KartaKregu)lista.Enter(p.B.Cx, p.Dostawa.ID.ToString(), 1);
            Assert.Same(p.Dostawa, karta.Pozycja);
        }

        [Fact]
        public void PrzeliczPozycje_WartoscToWydaneMinusPrzyjete_PlusRobociznaIKosztyWydzialowe_CenaGdyPusta()
        {
            var p = new Produkcja();
            p.Wspolczynniki(0.10m, 0.20m);
            var f = p.Rozlicz();
            // A zero price lets the recalculation derive the price from the value.
            f.WybranaPozycja.Cena = new DoubleCy(0);
            p.WskazKrag(f);
            // 20 kg of scrap at 5 comes back, worth 100.
            p.Odpad(f, 20, 5);

            f.PrzeliczWartosci();

            var poz = f.WybranaPozycja;
            // Coil 400 kg × 5 = 2000, less scrap of 100, gives 1900. KR = 10% × 1900 = 190. KW =
            // 20% × (1900 + 190) = 418. Net is 1900 + 190 + 418 = 2508, and the empty price
            // becomes 2508 / 100 mb = 25.08.
            Assert.Equal(190m, ((Currency)poz.Features["KR"]).Value);
            Assert.Equal(418m, ((Currency)poz.Features["KW"]).Value);
            Assert.Equal(2508m, poz.NettoCy.Value);
            Assert.Equal(25.08, poz.Cena.Value, 6);
        }

        [Fact]
        public void ZatwierdzenieROZ_OdmowaGdyNierozliczona_PotemRWP_PWP_PWO_Archiwum_Rezerwacja()
        {
            var p = new Produkcja(klient: "UNIBLACH");
            // Reservations are switched on in the configuration session; the last assertion finds
            // a Rezerwacja child of the order pointing at the PWP delivery.
            new CfgDachyConfigExtender { Session = p.B.Login.ConfigSession }.UzywajRezerwacji = true;
            var folia = p.B.Towar(RozliczenieExtender.FO_RAL, "mb");
            p.Przyjmij(folia, 100, 0.5);
            p.PozZO.Features["Foliowac"] = true;
            var f = p.Rozlicz();
            var roz = f.Dokument;

            // No coil has been pointed yet, so approval is refused and the ROZ stays in Bufor.
            var blad = Assert.Throws<Exception>(() => p.B.Zatwierdz(roz));

            Assert.Contains("nie jest prawidłowo rozliczona", blad.Message);
            Assert.Equal(StanDokumentuHandlowego.Bufor, roz.Stan);
            p.WskazKrag(f);
            p.Odpad(f, 20, 1);
            var rwp = p.Dziecko(roz, "Rozchód");
            // A hand-added 50 kg coil line is not among the RWP's positions after approval, which
            // hold only the foil and the element's 400 kg.
            p.B.Pozycja(rwp, p.Krag, 50);

            p.B.Zatwierdz(roz);

            Assert.Equal(StanDokumentuHandlowego.Zatwierdzony, rwp.Stan);
            Assert.Equal(new[] { "OP.FO.RAL 100.00 mb", "KR.7016.05 400.00 kg" }, rwp.Pozycje.Select(x => x.Towar.Kod + " " + x.Ilosc));
            // 1000 − 400 = 600 kg remain in MP.
            Assert.Equal(new Quantity(600, "kg"), p.B.Stan(p.Krag, "MP"));
            Assert.Equal(2050m, roz.Pozycje.Single().WartoscCy.Value);
            var pwp = p.Dziecko(roz, "Przyjęcie");
            Assert.Equal(StanDokumentuHandlowego.Zatwierdzony, pwp.Stan);
            // The PWP receives 100 mb into the order's MWG warehouse, at the same value as the ROZ
            // position.
            Assert.Equal("MWG", pwp.Magazyn.Symbol);
            Assert.Equal(2050m, pwp.Pozycje.Single().WartoscCy.Value);
            Assert.Equal(new Quantity(100, "mb"), p.B.Stan(p.Wyrob, "MWG"));
            var pwo = p.Dziecko(roz, "Przyjęcie odpadów");
            Assert.Equal(StanDokumentuHandlowego.Zatwierdzony, pwo.Stan);
            // The 20 kg of scrap goes onto its own PWO.
            Assert.Equal(new Quantity(20, "kg"), pwo.Pozycje.Single().Ilosc);
            // The settled order position is flagged as archival.
            Assert.Equal(true, p.PozZO.Features["Archiwalna"]);
            Assert.Same(pwp.Pozycje.Single(), p.Dziecko(p.ZO, "Rezerwacja").Pozycje.Single().Dostawa);
        }

        [Fact]
        public void ZatwierdzenieROZ_KoniecKregu_RWPWydajeResztęKregu()
        {
            var p = new Produkcja();
            p.Krag.Features["Kolor"] = "RAL7016";
            // A kg product under this code exists to receive what is left of the coil.
            var reszta = p.B.Towar("RAL", "kg");
            var f = p.Rozlicz();
            var el = p.WskazKrag(f);
            // Marking the element as the coil's end makes approval issue whatever the other
            // elements leave of the coil.
            el.KoniecKregu = true;
            f.WybranaPozycja = p.B.Pozycja(f.Dokument, p.Wyrob, 0); // pozycja bez ilości, z 10 kg kręgu
            p.WskazKrag(f).Ilosc = new Quantity(10, "kg");

            p.B.Zatwierdz(f.Dokument);

            var rwp = p.Dziecko(f.Dokument, "Rozchód");
            Assert.Equal(StanDokumentuHandlowego.Zatwierdzony, rwp.Stan);
            // Lines of 400 and 10 come from the elements, then 1000 − 410 = 590 kg, leaving zero
            // in MP. The 590 kg is received on the PWP as the product created above.
            Assert.Equal(new[] { 400.0, 10.0, 590.0 }, rwp.Pozycje.Select(x => x.Ilosc.Value).ToArray());
            Assert.Equal(new Quantity(0, "kg"), p.B.Stan(p.Krag, "MP"));
            Assert.Equal(new Quantity(590, "kg"), p.Dziecko(f.Dokument, "Przyjęcie").Pozycje.Single(x => x.Towar == reszta).Ilosc);
        }

        [Fact]
        public void ZatwierdzenieROZ_NaTasme_NumerPartiiTA_ZKreguIKolejnyPoPW()
        {
            // A Towar-type product coded TA.100 with width 100 makes the PWP batch number follow
            // the TA pattern.
            var p = new Produkcja("TA.100", TypTowaru.Towar);
            p.Wyrob.Features["Szerokość"] = "100";
            string rok = "_" + Date.Today.Year % 100;
            var pw = p.B.Dokument("PW", "MWG", null);
            // Two TA batches already exist: sequence 0001 ending in 03, and 0002 ending in 07.
            p.B.Pozycja(pw, p.Wyrob, 1).Features["NrPartii"] = "0001" + rok + "_TA_100_03";
            p.B.Pozycja(pw, p.Wyrob, 1).Features["NrPartii"] = "0002" + rok + "_TA_100_07";
            var f = p.Formularz((DokumentHandlowy)p.B.Akcja("Rozlicz Dokuemnt", p.ZO));
            p.WskazKrag(f);

            p.B.Zatwierdz(f.Dokument);

            // The coil card is 0001, so the new batch keeps that prefix and takes the next suffix
            // after that prefix's highest, 03 → 04. The 07 of sequence 0002 does not count.
            Assert.Equal("0001" + rok + "_TA_100_04", p.Dziecko(f.Dokument, "Przyjęcie").Pozycje.Single().Features["NrPartii"]);
        }

        [Fact]
        public void CofniecieDoBufora_UsuwaPWP_IRD_IPWO_ZdejmujeArchiwum_PrzeliczaPozycje_NaprawICofnijRozliczenie()
        {
            var p = new Produkcja(klient: "UNIBLACH");
            var f = p.Rozlicz();
            var roz = f.Dokument;
            p.WskazKrag(f);
            var odpad = p.Odpad(f, 20, 1);
            p.B.Zatwierdz(roz);
            var pwp = p.Dziecko(roz, "Przyjęcie");
            var rd = p.B.Dokument("RD", "MWG", p.ZO.Kontrahent);
            // An RD releases 100 mb from the PWP delivery, so it depends on the PWP.
            p.B.Pozycja(rd, p.Wyrob, 100).Dostawa = pwp.Pozycje.Single();
            var pwo = p.Dziecko(roz, "Przyjęcie odpadów");

            // Returning to Bufor deletes the PWP, the RD that used it and the PWO, and clears the
            // scrap's realisation. It also drops product stock to zero, removes the archive flag
            // and recalculates the net value: 2000 − 20 = 1980.
            p.Stan(roz, StanDokumentuHandlowego.Bufor);

            var dok = p.B.HM.DokHandlowe;
            Assert.Null(dok[pwp.ID]);
            Assert.Null(dok[rd.ID]);
            Assert.Null(dok[pwo.ID]);
            Assert.Null(odpad.RealizacjaPozycja);
            Assert.Equal(new Quantity(0, "mb"), p.B.Stan(p.Wyrob, "MWG"));
            Assert.Equal(false, p.PozZO.Features["Archiwalna"]);
            Assert.Equal(1980m, f.WybranaPozycja.NettoCy.Value);
            var rwp = p.Dziecko(roz, "Rozchód");
            p.B.Zatwierdz(roz);
            // Only the RWP goes back to Bufor; the ROZ stays approved.
            p.Stan(rwp, StanDokumentuHandlowego.Bufor);

            // The repair approves the RWP again, so 400 kg leave the coil.
            p.B.Akcja("Napraw Rozliczenie", roz);

            Assert.Equal(StanDokumentuHandlowego.Zatwierdzony, rwp.Stan);
            Assert.Equal(new Quantity(600, "kg"), p.B.Stan(p.Krag, "MP"));

            // Undoing the settlement returns the ROZ to Bufor and deletes every child document and
            // every element of the position, restoring the full 1000 kg.
            p.B.Akcja("Cofnij Rozliczenie", roz);

            Assert.Equal(StanDokumentuHandlowego.Bufor, roz.Stan);
            Assert.Empty(roz.Podrzędne);
            Assert.Empty(DachyExtModule.GetInstance(p.B.Session).RozDachElementy.WgPozycja[f.WybranaPozycja]);
            Assert.Equal(new Quantity(1000, "kg"), p.B.Stan(p.Krag, "MP"));
        }

        [Fact]
        public void UsuniecieROZ_UsuwaDokumentRozchodu()
        {
            var p = new Produkcja();
            var f = p.Rozlicz();
            p.WskazKrag(f);
            // The RWP already exists in Bufor once a coil is pointed, before any approval.
            var rwp = p.Dziecko(f.Dokument, "Rozchód");
            // a refused delete of the ROZ, then another ROZ (without a "Rozchód") deleted: the first one's RWP stays
            Host.Load(typeof(Odmowa).Assembly);
            Odmowa.Odmow = f.Dokument;
            Assert.Throws<InvalidOperationException>(() => f.Dokument.Delete());
            Odmowa.Odmow = null;
            p.B.Dokument("ROZ", "MP", null).Delete();
            Assert.Same(rwp, p.B.HM.DokHandlowe[rwp.ID]);

            // Inside a logged-out transaction committed through the UI path, deleting the ROZ also
            // deletes its RWP.
            using (ITransaction t = p.B.Session.Logout(true))
            {
                f.Dokument.Delete();
                t.CommitUI();
            }

            Assert.Null(p.B.HM.DokHandlowe[rwp.ID]);
        }

        [Theory]
        [InlineData(200, false)]
        [InlineData(220, true)]
        public void KorygujPWP_GdyPWPOdbiegaOdRWPPonad10Procent_ZatwierdzonaKorektaKPW(double odpadKg, bool korekta)
        {
            var p = new Produkcja();
            var f = p.Rozlicz();
            p.WskazKrag(f);
            // Scrap at 1 per kg: 200 kg is 200 and 220 kg is 220 against the 2000 coil value, and
            // only the second yields a KPW.
            p.Odpad(f, odpadKg, 1);
            p.B.Zatwierdz(f.Dokument);

            var kpw = (DokumentHandlowy)p.B.Akcja("Koryguj PWP", f.Dokument);

            Assert.Equal(korekta, kpw != null);
            if (korekta)
            {
                Assert.Equal("KPW", kpw.Definicja.Symbol);
                Assert.Equal(StanDokumentuHandlowego.Zatwierdzony, kpw.Stan);
                // The corrected net is 2000 − 220 = 1780; the stock stays at 100 mb because only
                // the value changes.
                Assert.Equal(1780m, kpw.Pozycje.Single().NettoCy.Value);
                Assert.Equal(new Quantity(100, "mb"), p.B.Stan(p.Wyrob, "MWG"));
            }
        }

        [Fact]
        public void KorygujPWPKoszt_IKorygujStanyPWP_I2_DodajaKosztyRobociznyIWydzialowe()
        {
            var p = new Produkcja();
            p.Wspolczynniki(0.10m, 0.20m);
            var f = p.Rozlicz();
            p.WskazKrag(f);
            p.B.Zatwierdz(f.Dokument);
            var pwp = p.Dziecko(f.Dokument, "Przyjęcie");

            var kpw = (DokumentHandlowy)p.B.Akcja("Koryguj PWP Koszt", pwp);

            // With no scrap, 2000 plus 10% labour (200) plus 20% of 2200 overhead (440) gives
            // 2640.
            Assert.Equal(2640m, kpw.Pozycje.Single().NettoCy.Value);
            var cx = p.B.Cx;
            // A stock date two days ahead and the MWG warehouse bound the stock corrections.
            cx.Set(new ObrotyParams(cx) { DataStanu = Date.Today.AddDays(2), Magazyn = p.B.Magazyn("MWG") });

            // With all 100 mb still in stock, the correction comes out as a ZPZ on the PWP
            // delivery.
            var zpz = (DokumentHandlowy)Host.RunAction("Koryguj stany PWP 2", cx, p.Wyrob);

            Assert.Equal("ZPZ", zpz.Definicja.Symbol);
            Assert.Same(pwp.Pozycje.Single(), zpz.Pozycje.Single().Dostawa);
            Assert.Equal(2640m, zpz.Pozycje.Single().WartoscCy.Value);
            var wz = p.B.Dokument("WZW", "MWG", p.ZO.Kontrahent);
            wz.Data = Date.Today.AddDays(5);
            // A sale of all 100 mb from the PWP delivery, five days ahead and so after the stock
            // date.
            p.B.Pozycja(wz, p.Wyrob, 100).Dostawa = pwp.Pozycje.Single();
            p.B.Zatwierdz(wz);

            // Another KPW is now made, dated on the stock date, again at 2640.
            Host.RunAction("Koryguj stany PWP", cx, p.Wyrob);

            var kpw2 = pwp.Podrzędne.Where(d => d.Definicja.Symbol == "KPW").Last();
            Assert.NotSame(kpw, kpw2);
            Assert.Equal(Date.Today.AddDays(2), kpw2.Data);
            Assert.Equal(2640m, kpw2.Pozycje.Single().NettoCy.Value);

            // a correction refused (closed period) is reported, not only traced
            Host.Load(typeof(Odmowa).Assembly);
            Odmowa.OdmowZatwierdzenia = "KPW";
            try
            {
                // With KPW approvals refused, the action throws an error naming the PWP. The
                // finally block clears the static field so that later tests are not refused.
                Assert.Contains(pwp.ToString(), Assert.Throws<Exception>(() => Host.RunAction("Koryguj stany PWP", cx, p.Wyrob)).Message);
            }
            finally
            {
                Odmowa.OdmowZatwierdzenia = null;
            }
        }

        [Fact]
        public void InwentaryzacjaDostawami_INWZeWszystkimiPartiamiTowaru()
        {
            var p = new Produkcja();
            // A second MP delivery of the same coil, at a different price.
            var drugi = p.Przyjmij(p.Krag, 300, 6);
            // Stock in MH, which an inventory of MP leaves out.
            p.B.Przyjmij(p.Krag, "MH", 200, 4);
            var kragB = p.B.Towar("KR.9005.05", "kg");
            var dostawaB = p.Przyjmij(kragB, 800, 6);
            var cx = p.B.Cx;
            cx.Set(p.B.Magazyn("MP"));

            // Produces one INW for the context's MP warehouse, with one position per delivery of
            // each chosen product at that delivery's quantity and price.
            var inw = (DokumentHandlowy)Host.RunAction("Inwentaryzacja dostawami", cx, p.Krag, kragB);

            Assert.Equal("INW", inw.Definicja.Symbol);
            Assert.Equal("MP", inw.Magazyn.Symbol);
            // Sorted by product and then by position ID, so the assertion does not depend on
            // insertion order.
            var poz = inw.Pozycje.OrderBy(x => x.Towar.ID).ThenBy(x => x.ID).ToList();
            Assert.Equal(new[] { p.Dostawa, drugi, dostawaB }, poz.Select(x => x.Dostawa));
            Assert.Equal(new[] { "1000 x 5", "300 x 6", "800 x 6" }, poz.Select(x => x.Ilosc.Value + " x " + x.Cena.Value));
            cx.Set(new Towar[0]);
            // An empty product array yields a document with no positions.
            Assert.Empty(((FunkcjaINWDostawami)Host.CreateWith(typeof(FunkcjaINWDostawami), cx)).Funkcja().Pozycje);
        }

        [Fact]
        public void UruchomSchematDachy_ZDanychProdukcji_TworzyROZ_ZRelacjaElementamiFoliaZrealizowanymi()
        {
            var p = new Produkcja();
            var ral = p.B.Towar(RozliczenieExtender.FO_RAL, "mb");
            p.Przyjmij(ral, 500, 0.5);
            p.Wyrob.Features["Kolor"] = "RAL7016";
            // The data file is looked up next to the test binaries.
            DokumentLibraryCore.Erp.conn = Path.Combine(AppContext.BaseDirectory, "dachy-produkcja.xml");
            // The file refers to these IDs, so the fixture must produce exactly these warehouse,
            // delivery, product, position and order IDs.
            Assert.Equal(new[] { 2, 1, 2, 2, 2 }, new[] { p.B.Magazyn("MP").ID, p.Dostawa.ID, p.Wyrob.ID, p.PozZO.ID, p.ZO.ID });

            // Runs the schema over the file's data, creating a ROZ in MP that carries the file's
            // number as its foreign number.
            p.B.Akcja("Uruchom Schemat Dachy");

            var roz = p.B.HM.DokHandlowe.Single(d => d.Definicja.Symbol == "ROZ");
            Assert.Equal("R/7/2025", roz.Obcy.Numer);
            Assert.Equal("MP", roz.Magazyn.Symbol);
            var poz = roz.Pozycje.Single();
            Assert.Same(p.PozZO, poz.Nadrzędne["Zamówienie"].Pozycja);
            Assert.Equal(new Quantity(100, "mb"), poz.Ilosc);
            var el = DachyExtModule.GetInstance(p.B.Session).RozDachElementy.WgPozycja[poz].ToList();
            var krag = el.Single(e => e.Typ == TypElementuRozliczenia.Towar);
            Assert.Same(p.Dostawa, krag.Dostawa);
            Assert.Equal(new Quantity(410, "kg"), krag.Ilosc);
            // 410 kg × 5 = 2050, and the element is marked as the coil's end.
            Assert.Equal(2050m, krag.Wartosc.Value);
            Assert.True(krag.KoniecKregu);
            var folia = el.Single(e => e.Typ == TypElementuRozliczenia.Folia);
            Assert.Equal(new Quantity(100, "mb"), folia.Ilosc);
            var rwp = roz.Podrzędne["Rozchód"].Dokument;
            // The RWP issues the 410 kg of coil and the 100 mb of foil.
            Assert.Equal(new[] { 410.0, 100.0 }, rwp.Pozycje.Select(x => x.Ilosc.Value));
        }
    }
}
