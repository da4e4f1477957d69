/*
 * Tests the roofing extension on a freshly logged-in Baza per test. The areas covered are the
 * product card form, which derives code, name, unit and weight from profile and coil parameters;
 * actions that create derived cards or attach related documents; the coil card; the profile price
 * list; the per-database settings; and the list views with their filter parameters. Each test
 * builds master data and documents through the Baza helpers. It then drives form extenders,
 * workers and view infos the way the UI does: it puts rows or parameters into a Context, calls
 * their members and asserts on the goods or rows they produce. Profil, Krag and Formularz prepare
 * cards through the form extender, and Zamowienia builds three approved orders, each with a
 * different kind of subordinate document.
 */
using System;
using System.Linq;
using DachyDBExt;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Handel;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;
using Soneta.Zadania;
using Xunit;
using Typ = DachyExt.DachyKartotekaWorker.TypKaroteki;

namespace DachyExt.Tests
{
    public class KartotekiListyTests
    {
        // Profil wprowadzony na formularzu kartoteki: typ Profil, Kod2 "T18", parametry konstrukcyjne.
        private static Towar Profil(Baza b, string kod2 = "T18", string jm = "m2")
        {
            // The code is left empty because the form derives it from Typ and Kod2; the first test
            // expects PROFIL.T18.
            var profil = b.Towar("", jm, TypTowaru.Usługa);
            profil.Nazwa = "Trapez " + kod2;
            var form = Formularz(b, profil);
            form.Typ = Typ.Profil;
            form.Kod2 = kod2;
            profil.Features["ProfilSzerokosc"] = "1250";
            profil.Features["SzerokoscCalkowita"] = 1250;
            // The total width of 1250 and the Statnosc of 10 % both enter the weight of any sheet
            // made from this profile.
            profil.Features["Statnosc"] = new Percent(0.1m);
            return profil;
        }

        // Krąg: typ Krąg, parametry wybrane ze słowników, kod z szerokości i właściwości.
        private static Towar Krag(Baza b, string grubosc = "0.50", double mbKg = 4.0)
        {
            // The coil code is built from width, thickness and colour; with the defaults it comes
            // out as KR.1250.0.50.RAL3009.
            var krag = b.Towar("", "kg");
            var form = Formularz(b, krag);
            form.Typ = Typ.Krąg;
            form.Szerokosc = "1250";
            form.Grubosc = grubosc;
            form.Kolor = "RAL3009";
            form.Cynk = "Z275";
            form.Huta = "ARC";
            form.Material = "Powlekane";
            form.Gatunek = "S250";
            krag.Nazwa = "Krąg STAL " + grubosc + " RAL3009";
            // Products made from this coil read MbKg for their weight; with the default 4.0 and
            // the standard profile the weight is 3.52.
            krag.Features["MbKg"] = mbKg;
            return krag;
        }

        /// <summary>
        /// Relation service from the session, used below to create subordinate documents and to
        /// attach superior ones.
        /// </summary>
        private static IRelacjeService Relacje(Baza b) => (IRelacjeService)b.Session.GetService(typeof(IRelacjeService));

        /// <summary>
        /// Each call puts the goods into a fresh context and builds a new extender over it. Tests
        /// call it again to read values such as AutoNazwa or WyrobyPochodne from another card.
        /// </summary>
        private static DachyKartotekaExtender Formularz(Baza b, Towar t)
        {
            var cx = b.Cx;
            cx.Set(t);
            return new DachyKartotekaExtender(cx);
        }

        /// <summary>
        /// Choosing Blacha sets the group, the unit m2 and the type Wyrób. Choosing a profile and a
        /// coil then builds the code from the profile's Kod2 plus the coil's thickness and colour,
        /// and the name from the profile name plus the coil's material part.
        /// </summary>
        [Fact]
        public void KartotekaWyrobu_ProfilIKrag_DajaKodNazweIWage_APrzeliczenieWagiPochodnych()
        {
            var b = new Baza();
            var profil = Profil(b);
            var krag = Krag(b);
            Assert.Equal("PROFIL.T18", profil.Kod);
            Assert.Equal("KR.1250.0.50.RAL3009", krag.Kod);

            var wyrob = b.Towar("", "szt");
            var form = Formularz(b, wyrob);
            form.Typ = Typ.Blacha;
            Assert.Equal("\\Blachy\\", wyrob.Features["Asortyment"]);
            Assert.Equal("m2", wyrob.Jednostka.Kod);
            Assert.Equal(TypTowaru.Wyrób, wyrob.Typ);
            // A Blacha card is a product with automatic naming and parameters shown, IsNotKod2 is
            // true, and it is not a coil.
            Assert.True(form.AutoNazwa && form.isWyrob && form.ShowParametry && form.IsNotKod2 && !form.IsKrag);

            form.Profil = profil;
            form.SurowiecKrag = krag;
            Assert.Equal("BL.T18.0.50.RAL3009", wyrob.Kod);
            Assert.Same(krag, form.SurowiecKrag);
            Assert.Equal("Trapez T18 STAL 0.50 RAL3009", wyrob.Nazwa);
            Assert.Equal(3.52, wyrob.MasaNetto.Value, 6); // 4 kg/mb * 1000 / 1250 mm * 110 %
            Assert.Equal("#404060", form.worker.KolorTowar);
            // The product card has no derived products of its own; the coil lists this product,
            // and the coil picker offers only the one coil.
            Assert.Null(form.WyrobyPochodne);
            Assert.Equal(new[] { wyrob }, Formularz(b, krag).WyrobyPochodne);
            Assert.Contains(profil, ((View)form.GetListProfil()).Rows);
            Assert.Equal(new Row[] { krag }, ((View)form.GetListSurowiecKrag()).Rows);
            Assert.Equal(new[] { "\\Blachy" }, (string[])form.GetListGrupa());

            // After MbKg rises from 4 to 5, the recalculation action on the coil updates its
            // products: 5 * 1000 / 1250 * 1.1 = 4.4.
            krag.Features["MbKg"] = 5.0;
            b.Akcja("Przelicz wagę pochodnych", krag);
            Assert.Equal(4.4, wyrob.MasaNetto.Value, 6);

            // A manual name switches AutoNazwa off on a newly opened form, and UzyjNazwy restores
            // the generated name.
            wyrob.Nazwa = "Blacha na dach";
            Assert.False(Formularz(b, wyrob).AutoNazwa);
            Formularz(b, wyrob).UzyjNazwy();
            Assert.Equal("Trapez T18 STAL 0.50 RAL3009", wyrob.Nazwa);

            // Krąg wybrany przed profilem, potem profil wyczyszczony: waga zero, bez błędu.
            var drugi = Formularz(b, b.Towar("", "szt"));
            drugi.Typ = Typ.Blacha;
            drugi.SurowiecKrag = krag;
            drugi.Profil = profil;
            drugi.Profil = null;
            Assert.Equal(0, drugi.Towar.MasaNetto.Value);
        }

        /// <summary>
        /// The profile list holds T18 twice. The action makes one card per distinct profile and
        /// returns the first. A second run finds both cards already made and returns null, and the
        /// action is not offered on a profile card.
        /// </summary>
        [Fact]
        public void TworzKartotekiWyrobow_NaKregu_KartaNaKazdyProfilBezPowtorzen()
        {
            var b = new Baza();
            var t18 = Profil(b);
            var t35 = Profil(b, "T35");
            var krag = Krag(b);
            var cx = b.Cx;
            // The action reads the chosen profiles from parameters put into the context before it
            // runs.
            cx.Set(new FunkcjaGenerujKartoteki.TworzKartotekeParms(cx) { Profile = new[] { t18, t35, t18 } });

            var pierwsza = (Towar)Host.RunAction("Twórz karoteki wyrobów", cx, krag);

            Assert.Equal("BL.T18.0.50.RAL3009", pierwsza.Kod);
            var wyroby = Formularz(b, krag).WyrobyPochodne;
            Assert.Equal(new[] { "BL.T18.0.50.RAL3009", "BL.T35.0.50.RAL3009" }, wyroby.Select(t => t.Kod));
            Assert.Null(Host.RunAction("Twórz karoteki wyrobów", cx, krag));
            Assert.Equal(2, Formularz(b, krag).WyrobyPochodne.Count());
            Assert.DoesNotContain("Twórz karoteki wyrobów", Host.ActionsFor(cx, t18));
        }

        // Zakup kręgu na PZ 2 w MWG, przesunięcie części do MP (MMP) i przerób w rozliczeniu zlecenia z zamówienia.
        [Fact]
        public void KartaKregu_StanZakupPrzerobyMarzaWydajnoscIKalkulatorProfilu()
        {
            var b = new Baza();
            var profil = Profil(b);
            var krag = Krag(b);
            var pz = b.Dokument("PZ 2", "MWG", b.Kontrahent("HUTA"));
            var pzPoz = b.Pozycja(pz, krag, 1000, 5);
            b.Zatwierdz(pz);
            // The MM has no contractor and moves 400 of the 1000 kg from MWG to MP. Approving it
            // creates one subordinate document, whose single position is the coil lot in MP.
            var mm = b.Dokument("MM", "MWG", null);
            mm.MagazynDo = b.Magazyn("MP");
            b.Pozycja(mm, krag, 400);
            b.Zatwierdz(mm);
            var mmpPoz = mm.Podrzędne.Single().Pozycje.Single();

            var zo = b.Dokument("ZO", "MWG", b.Kontrahent("KOWALSKI"));
            b.Pozycja(zo, b.Towar("BL.T18", "m2", TypTowaru.Wyrób), 10, 30);
            b.Zatwierdz(zo);
            // A production order is created from the order, and a settlement from the production
            // order. The settlement's single position gets one extension element that uses 35 kg
            // of the MP lot to make 10 m2.
            var zlecp = Relacje(b).NowyPodrzednyIndywidualny(new[] { zo }, "ZLECP", null, null)[0];
            var roz = Relacje(b).NowyPodrzednyIndywidualny(new[] { zlecp }, "ROZ", null, null)[0];
            var el = new RozDachElem(roz.Pozycje.Single());
            DachyExtModule.GetInstance(b.Session).RozDachElementy.AddRow(el);
            el.Dostawa = mmpPoz;
            el.IloscWyrobu = new Quantity(10, "m2");
            el.Ilosc = new Quantity(35, "kg");

            // The card is opened from the MP position but points to the original PZ position, and
            // shows the 400 still in MP.
            var karta = ((KartaKreguWorker)Host.CreateWorker("KartaKregu", mmpPoz)).KartaKregu;
            Assert.Same(pzPoz, karta.Pozycja);
            Assert.Equal(400, karta.Stan.Value);
            Assert.Equal("MP", karta.Magazyn.Symbol);
            // The number joins 0001, the PZ year modulo 100 and KR_1250. The barcode is the PZ
            // position ID padded with zeros to 11 digits.
            Assert.Equal("0001_" + (pz.Data.Year % 100) + "_KR_1250", karta.Numer);
            Assert.Equal(pzPoz.ID.ToString().PadLeft(11, '0'), karta.Barcode);
            Assert.Same(mmpPoz, karta.PozycjaMMP);
            Assert.Equal(new[] { el }, karta.Przeroby);
            // 35 kg at 4 kg/mb gives 8.75 mb. Sale value is 10 m2 at 30 = 300. The margin is 300
            // minus the purchase of 1000 kg at 5 = 5000, which gives -4700.
            Assert.Equal(35, karta.PrzerobRazemKg.Value);
            Assert.Equal(8.75, karta.PrzerobRazemMB.Value, 6);
            Assert.Equal(300m, karta.WartoscSprzedazy.Value);
            Assert.Equal(-4700m, karta.MarzaSprzedazy.Value);
            Assert.Equal(4.0, karta.WydajnoscRzeczysista);
            Assert.Equal(4.0, karta.WydajnoscZakladana);

            // Setting the card's yield writes it into the MbKg feature of the PZ position.
            karta.WydajnoscKregu = 4.2;
            Assert.Equal(4.2, (double)pzPoz.Features["MbKg"]);

            // Once the profile is chosen, the calculator quantity takes the profile unit m2, and
            // the profile price is derived from the lot's purchase price.
            karta.Profil = profil;
            Assert.Equal("m2", karta.KalkIlosc.Symbol);
            Assert.Equal(17.6m, karta.CenaProfilu.Value); // 3,52 kg/m2 * 5 zł/kg
            // 10 m2 at 17.6 gives 176.
            karta.KalkIlosc = new Quantity(10, "m2");
            Assert.Equal(176m, karta.KalkWartosc.Value);
        }

        [Fact]
        public void CennikProfili_WidokCennikaIKartyProfilu()
        {
            var b = new Baza();
            var t18 = Profil(b);
            var t35 = Profil(b, "T35");
            var ceny = DachyExtModule.GetInstance(b.Session).ProfilCeny;
            var c1 = new ProfilCena { Profil = t18, Material = "Powlekane", Cena = new Currency(30m) };
            var c2 = new ProfilCena { Profil = t35, Material = "Powlekane", Cena = new Currency(40m) };
            ceny.AddRow(c1);
            ceny.AddRow(c2);

            // With no filter the price list shows both Powlekane prices, while the T35 form shows
            // only its own. Choosing T18 narrows the list to its two materials, and choosing Ocynk
            // narrows it to one.
            var cennik = (CenyProfiliExtender)Host.CreateWith(typeof(CenyProfiliExtender), b.Cx);
            Assert.Equal(new Row[] { c1, c2 }, ((View)cennik.CenyProfilPowloki).Rows);
            Assert.Equal(new Row[] { c2 }, ((View)Formularz(b, t35).CenyProfilPowloki).Rows);
            var c3 = new ProfilCena { Profil = t18, Material = "Ocynk", Cena = new Currency(25m) };
            ceny.AddRow(c3);
            cennik.Profil = t18;
            Assert.Equal(new Row[] { c1, c3 }, ((View)cennik.CenyProfilPowloki).Rows);
            cennik.Powloka = "Ocynk";
            Assert.Equal(new Row[] { c3 }, ((View)cennik.CenyProfilPowloki).Rows);
        }

        [Fact]
        public void UstawieniaDachy_ZapisanePerBaza_WidoczneDlaSerwisuIAdministratora()
        {
            var b = new Baza();
            // Values are written through the login's config session. A new extender on another
            // session of the same login reads them back, and a second Baza reads WspRobocizna as
            // zero.
            var cfg = (CfgDachyConfigExtender)Host.CreateWith(typeof(CfgDachyConfigExtender), new Context(b.Login.ConfigSession));
            cfg.WspRobocizna = new Percent(0.15m);
            cfg.UzywajRezerwacji = true;
            Assert.True(cfg.IsVisible);

            var odczyt = new CfgDachyConfigExtender { Session = b.Login.CreateSession() };
            Assert.Equal(new Percent(0.15m), odczyt.WspRobocizna);
            Assert.True(odczyt.UzywajRezerwacji && !odczyt.UzywajCynk);
            Assert.Equal(Percent.Zero, new CfgDachyConfigExtender { Session = new Baza().Session }.WspRobocizna);

            // IsVisible follows the login's current operator: it is true for serwis2 and false for
            // another operator name.
            b.Login.Operator = new Operator("serwis2");
            Assert.True(cfg.IsVisible);
            b.Login.Operator = new Operator("Kowalski");
            Assert.False(cfg.IsVisible);
        }

        [Theory]
        [InlineData("MWG", "WZW")]
        [InlineData("F02", "WZF")]
        public void DodajWZdoFV_WZTegoKontrahentaPrzypisanaDoFaktury(string magazyn, string symbol)
        {
            var b = new Baza();
            var fv = b.Dokument("FV", magazyn, b.Kontrahent("KOWALSKI"));

            var wz = (DokumentHandlowy)b.Akcja("Dodaj WZ do FV", fv);

            Assert.Equal(symbol, wz.Definicja.Symbol);
            Assert.Same(fv.Magazyn, wz.Magazyn);
            Assert.Same(fv.Kontrahent, wz.Kontrahent);
            Assert.Same(fv, wz.Features["PrzypisanyDo"]);
            b.Zatwierdz(fv);
            Assert.DoesNotContain("Dodaj WZ do FV", Host.ActionsFor(b.Cx, fv));
        }

        // Zaliczki kontrahenta: nierozliczona, rozliczona w całości, rozliczona częściowo; obca i nie-ZAL pomijane.
        [Fact]
        public void DodajFaktureZaliczkowa_DolaczaTylkoNierozliczoneZaliczkiKontrahenta()
        {
            var b = new Baza();
            var kowalski = b.Kontrahent("KOWALSKI");
            var usluga = b.Towar("US.TRANSPORT", "szt", TypTowaru.Usługa);
            // Each document gets one service position whose price is the document's value.
            DokumentHandlowy Dok(string symbol, Soneta.CRM.Kontrahent k, double wartosc)
            {
                var d = b.Dokument(symbol, "MWG", k);
                b.Pozycja(d, usluga, 1, wartosc);
                return d;
            }
            var wolna = Dok("ZAL", kowalski, 100);
            var rozliczona = Dok("ZAL", kowalski, 200);
            var czesciowa = Dok("ZAL", kowalski, 300);
            Dok("ZAL", b.Kontrahent("NOWAK"), 400);
            Dok("FV", kowalski, 500);
            var stara = Dok("FV", kowalski, 600);
            // The older invoice settles the 200 advance in full and the 300 advance in part, with
            // its relation value lowered to 120.
            Relacje(b).DolaczNadrzedny(new[] { stara }, "Faktura zaliczkowa", null,
                new HandlerSet { WybierzDokumentyCallback = w => w.DokumentyWybrane = new[] { rozliczona, czesciowa } });
            czesciowa.PodrzedneRelacje.Single().Wartosc = new Currency(120m);

            var fv = b.Dokument("FV", "MWG", kowalski);
            // The action attaches the unsettled and the partly settled advances as superior
            // documents with relation type Rozliczenia, and it returns the advance relations page.
            // It is not offered again on the same invoice.
            var wynik = (Soneta.Business.UI.FormActionResult)b.Akcja("Dodaj Fakturę ZALICZKOWĄ", fv);

            Assert.Equal("DokumentHandlowy.DokumentRelacjeZaliczek.pageform.xml", wynik.PageName);
            Assert.Equal(new[] { wolna, czesciowa }, fv.Nadrzędne.ToArray());
            Assert.All(fv.NadrzedneRelacje, r => Assert.Equal(TypRelacjiHandlowej.Rozliczenia, r.Typ));
            Assert.DoesNotContain("Dodaj Fakturę ZALICZKOWĄ", Host.ActionsFor(b.Cx, fv));
        }

        [Fact]
        public void Specyfikacja_TworzonaZDowodowDostawy_KolejnoscPrzesunieciaIDodawanieBezPowtorzen()
        {
            var b = new Baza();
            var k = b.Kontrahent("KOWALSKI");
            var dd1 = b.Dokument("DD", "MWG", k);
            var dd2 = b.Dokument("DD", "MWG", k);
            var dd3 = b.Dokument("DD", "MWG", k);

            // The specification keeps the order of the selection, dd2 then dd1, and its picker
            // offers all three DD documents.
            var trans = (Zadanie)b.Akcja("Twórz specyfikacje", dd2, dd1);

            var cx = b.Cx;
            cx.Set(trans);
            var spec = (SpecyfikacjaTranspExtedner)Host.CreateWith(typeof(SpecyfikacjaTranspExtedner), cx);
            DokumentHandlowy[] Kolejnosc() => spec.ListaDokumenty.Select(d => (DokumentHandlowy)d.Dokument).ToArray();
            Assert.True(spec.IsSpecyfikacja);
            Assert.Equal(new[] { dd2, dd1 }, Kolejnosc());
            Assert.Equal(new Row[] { dd1, dd2, dd3 }, ((View)spec.GetListDodajDowod()).Rows);

            // Adding dd3 appends it, while adding dd1 a second time leaves the list unchanged.
            // SpecKolejnosc numbers the entries 1 to 3, and Sortuj keeps that numbering.
            spec.DodajDowod = dd3;
            spec.DodajDowod = dd1;
            Assert.Equal(new[] { dd2, dd1, dd3 }, Kolejnosc());
            Assert.Equal(new[] { 1, 2, 3 }, spec.ListaDokumenty.Select(d => (int)d.Features["SpecKolejnosc"]));
            spec.Sortuj();
            Assert.Equal(new[] { 1, 2, 3 }, spec.ListaDokumenty.Select(d => (int)d.Features["SpecKolejnosc"]));

            // DoGory moves the selected third entry up one place, NaDol moves the first entry down
            // one place, and Pokaz returns the selected entry's document.
            spec.WybranyDokument = spec.ListaDokumenty[2];
            spec.DoGory();
            Assert.Equal(new[] { dd2, dd3, dd1 }, Kolejnosc());
            spec.WybranyDokument = spec.ListaDokumenty[0];
            spec.NaDol();
            Assert.Equal(new[] { dd3, dd2, dd1 }, Kolejnosc());
            Assert.Same(dd2, spec.Pokaz());
        }

        /// <summary>
        /// Prefix, three zeros, then the ID padded to six digits; for example, ZO with ID 42 gives
        /// ZO000000042.
        /// </summary>
        private static string Kod(string prefiks, Row dok) => prefiks + "000" + dok.ID.ToString().PadLeft(6, '0');

        // Trzy zatwierdzone ZO: pierwsze z DD (towar na stanie MH), drugie ze zleceniem, trzecie z WZ.
        private static (DokumentHandlowy[] zo, DokumentHandlowy dd, DokumentHandlowy zl, DokumentHandlowy wz) Zamowienia(Baza b)
        {
            var naStanie = b.Towar("BL.A", "m2", TypTowaru.Wyrób);
            var brak = b.Towar("BL.B", "m2", TypTowaru.Wyrób);
            // Only BL.A gets stock: 100 m2 received into MH.
            var pz = b.Dokument("PZ", "MH", b.Kontrahent("HUTA"));
            b.Pozycja(pz, naStanie, 100, 20);
            b.Zatwierdz(pz);
            // The first order uses the goods in stock and the other two use the goods with no
            // stock. Each order is approved before its subordinate document is created.
            var zo = new[] { b.Kontrahent("KOWALSKI"), b.Kontrahent("NOWAK"), b.Kontrahent("WIS") }.Select((k, i) =>
            {
                var d = b.Dokument("ZO", "MWG", k);
                b.Pozycja(d, i == 0 ? naStanie : brak, 10, 30);
                b.Zatwierdz(d);
                return d;
            }).ToArray();
            return (zo, Relacje(b).NowyPodrzednyIndywidualny(new[] { zo[0] }, "DD", null, null)[0],
                Relacje(b).NowyPodrzednyIndywidualny(new[] { zo[1] }, "ZLECP", null, null)[0],
                Relacje(b).NowyPodrzednyIndywidualny(new[] { zo[2] }, "WZW", null, null)[0]);
        }

        [Fact]
        public void PanelZamowien_FiltryKodowKreskowychStanuIDowoduDostawy()
        {
            var b = new Baza();
            var (zo, dd, zl, wz) = Zamowienia(b);
            var panel = new PanelZamowien();
            var cx = b.Cx;
            panel.OnInitContext(cx);
            cx.Get(out ZamowieniaParms parms);
            // Sets the barcode filter, rebuilds the view and maps each position row to its
            // document.
            DokumentHandlowy[] Lista(string kody)
            {
                parms.KodyKreskowe = kody;
                return panel.OnCreateView(cx).Rows.Select(p => ((PozycjaDokHandlowego)p).Dokument).ToArray();
            }

            // A code reaches its order directly (ZO) or through a DD, a ZL or a WZ. Malformed or
            // unknown entries in a semicolon list are skipped. When no entry matches, as with ZO12
            // and an XX prefix, all three orders show.
            Assert.Equal(new[] { zo[1] }, Lista(Kod("ZO", zo[1])));
            Assert.Equal(new[] { zo[1] }, Lista("ZO000ABC123;" + Kod("ZO", zo[1])));
            Assert.Equal(new[] { zo[0] }, Lista(Kod("DD", dd)));
            Assert.Equal(new[] { zo[1] }, Lista(Kod("ZL", zl)));
            Assert.Equal(new[] { zo[0], zo[2] }, Lista(Kod("WZ", wz) + ";ZO1;" + Kod("ZO", zo[0]) + ";ZO000000000"));
            Assert.Equal(zo, Lista("ZO12;" + Kod("XX", zo[1])));

            // NaStanie keeps the order for the goods in stock, Brak keeps the other two and
            // Czesciowo keeps all three. Choosing a DD narrows the list to its order.
            parms.StanMagazynu = ZamowieniaParms.StanMagazynuWybor.NaStanie;
            Assert.Equal(new[] { zo[0] }, Lista(""));
            parms.StanMagazynu = ZamowieniaParms.StanMagazynuWybor.Brak;
            Assert.Equal(new[] { zo[1], zo[2] }, Lista(""));
            parms.StanMagazynu = ZamowieniaParms.StanMagazynuWybor.Czesciowo;
            Assert.Equal(zo, Lista(""));
            parms.DD = dd;
            Assert.Equal(new[] { zo[0] }, Lista(""));
        }

        [Fact]
        public void ListaZamowienUB_ZamowieniaZFiltramiINowymZamowieniem_ZFWFilii()
        {
            var b = new Baza();
            var (zo, dd, zl, wz) = Zamowienia(b);
            var lista = new ListaZamowienUB();
            var cx = b.Cx;
            lista.OnInitContext(cx);
            cx.Get(out ZamowieniaParms parms);

            // With no filters all three orders show. The contractor, barcode and stock filters
            // narrow the list as in the panel, the malformed ZL entry is skipped, and Archiwalna
            // hides an order.
            Assert.Equal(zo, lista.OnCreateView(cx).Rows);
            parms.Kontrahent = zo[1].Kontrahent;
            Assert.Equal(new[] { zo[1] }, lista.OnCreateView(cx).Rows);
            parms.Kontrahent = null;
            parms.KodyKreskowe = Kod("DD", dd) + ";" + Kod("WZ", wz) + ";ZLxxx000abc";
            Assert.Equal(new[] { zo[0], zo[2] }, lista.OnCreateView(cx).Rows);
            parms.KodyKreskowe = Kod("ZL", zl);
            Assert.Equal(new[] { zo[1] }, lista.OnCreateView(cx).Rows);
            parms.KodyKreskowe = "";
            parms.StanMagazynu = ZamowieniaParms.StanMagazynuWybor.NaStanie;
            Assert.Equal(new[] { zo[0] }, lista.OnCreateView(cx).Rows);
            parms.StanMagazynu = ZamowieniaParms.StanMagazynuWybor.Wszystkie;
            zo[2].Features["Archiwalna"] = true;
            Assert.Equal(new[] { zo[0], zo[1] }, lista.OnCreateView(cx).Rows);

            var nowy = new Context(b.Session);
            // The view's new row starts a ZO in MWG.
            lista.OnCreateView(cx).NewRows.Single().InitContext(nowy);
            Assert.Equal("ZO MWG", nowy[typeof(DefDokHandlowego)] + " " + nowy[typeof(Magazyn)]);

            // With StandardowyMagazyn set to F02 in the database items, the list rebuilt from a
            // fresh context shows only the ZF of that warehouse.
            b.Login.Database.Items["StandardowyMagazyn"] = "F02";
            var zf = b.Dokument("ZF", "F02", zo[0].Kontrahent);
            b.Zatwierdz(zf);
            cx = b.Cx;
            lista.OnInitContext(cx);
            Assert.Equal(new[] { zf }, lista.OnCreateView(cx).Rows);
        }

        [Fact]
        public void Listy_RozliczeniaZleceniaDowodyDostawyTransportyIKartyKregow()
        {
            var b = new Baza();
            var k1 = b.Kontrahent("KOWALSKI");
            var k2 = b.Kontrahent("NOWAK");
            var roz = b.Dokument("ROZ", "MP", k1);
            var zlecp = b.Dokument("ZLECP", "MWG", k1);
            // There are four DD documents: two current ones for different contractors, one dated
            // 400 days back and one archived. The default view shows only the first two.
            var dd = new[] { k1, k2, k1, k1 }.Select(k => b.Dokument("DD", "MWG", k)).ToArray();
            dd[2].Data = Date.Today.AddDays(-400);
            dd[3].Features["Archiwalna"] = true;
            var trans = b.Akcja("Twórz specyfikacje", dd[0]);
            var krag = Krag(b);
            var pz = b.Dokument("PZ 2", "MWG", k2);
            var pzPoz = b.Pozycja(pz, krag, 1000, 5);
            var rynna = b.Towar("RY.125", "szt");
            b.Pozycja(pz, rynna, 10, 20);
            b.Zatwierdz(pz);
            var bo = b.Dokument("BO", "MWG", k2);
            var boPoz = b.Pozycja(bo, Krag(b, "0.60"), 500, 6);
            b.Pozycja(bo, rynna, 5, 20);
            b.Zatwierdz(bo);
            Context cx = null;
            View Widok(ViewInfo vi, Action<Context> parametry = null)
            {
                cx = b.Cx;
                vi.OnInitContext(cx);
                parametry?.Invoke(cx);
                return vi.OnCreateView(cx);
            }
            string Nowy(View v, params Type[] typy)
            {
                var c = new Context(b.Session);
                v.NewRows.Single().InitContext(c);
                return string.Join(" ", typy.Select(t => c[t]));
            }

            var rozliczenia = Widok(new RozliczeniaViewInfo());
            Assert.Equal(new[] { roz }, rozliczenia.Rows);
            Assert.Equal("ROZ MP", Nowy(rozliczenia, typeof(DefDokHandlowego), typeof(Magazyn)));
            Assert.Equal(new[] { zlecp }, Widok(new PanelProdukcja()).Rows);

            var dowody = Widok(new DowodyDostawyViewInfo());
            Assert.Equal(new[] { dd[0], dd[1] }, dowody.Rows);
            Assert.Equal("DD MWG", Nowy(dowody, typeof(DefDokHandlowego), typeof(Magazyn)));
            // The contractor filter over the whole period adds the old DD, and the Archiwalne
            // status shows only the archived one.
            Assert.Equal(new[] { dd[0], dd[2] }, Widok(new DowodyDostawyViewInfo(), c => { c.Get(out DDParms p); p.Kontrahent = k1; p.Okres = FromTo.All; }).Rows);
            Assert.Equal(new[] { dd[3] }, Widok(new DowodyDostawyViewInfo(), c => { c.Get(out DDParms p); p.Status = ZamowieniaParms.StatusZamowienia.Archiwalne; }).Rows);

            var transporty = Widok(new TransportyViewInfo());
            Assert.Equal(new[] { trans }, transporty.Rows);
            Assert.Equal("TRANS SzablonRealizacjiZadania", Nowy(transporty, typeof(DefinicjaZadania), typeof(RodzajZadania)));

            var kartyVi = new KartyKreguView();
            // Coil cards list only the coil positions of PZ 2 and BO, not the gutter positions;
            // filtering by goods picks one lot each.
            Assert.Equal(new[] { pzPoz, boPoz }, Widok(kartyVi).Rows);
            Assert.Equal(new[] { boPoz }, Widok(kartyVi, c => { c.Get(out KarrtyKregowParams p); p.Kartoteka = boPoz.Towar; }).Rows);
            Assert.Equal(new[] { pzPoz }, Widok(kartyVi, c => { c.Get(out KarrtyKregowParams p); p.Kartoteka = krag; }).Rows);
            // Opening a card position returns its KartaKregu, with the full 1000 still in stock.
            var karta = (KartaKregu)kartyVi.OnAction(cx, ActionEventArgs.Actions.OpenData, pzPoz);
            Assert.Same(pzPoz, karta.Pozycja);
            Assert.Equal(1000, karta.Stan.Value);

            // No ROZ belongs to the second contractor and none is settled, no ZLECP belongs to
            // that contractor, and no coil lies in MP.
            Assert.Empty(Widok(new RozliczeniaViewInfo(), c => { c.Get(out RozliczeniaViewInfo.RozliczeniaParms p); p.Kontrahent = k2; }).Rows);
            Assert.Empty(Widok(new RozliczeniaViewInfo(), c => { c.Get(out RozliczeniaViewInfo.RozliczeniaParms p); p.Stan = RozliczeniaViewInfo.RozliczeniaParms.StanZlecen.Rozliczone; }).Rows);
            Assert.Empty(Widok(new PanelProdukcja(), c => { c.Get(out PanelProdukcja.ZleceniaParms p); p.Kontrahent = k2; }).Rows);
            Assert.Empty(Widok(kartyVi, c => { c.Get(out KarrtyKregowParams p); p.Magazyn = b.Magazyn("MP"); }).Rows);
            // Once the RW issues all 500 of the BO coil, that card leaves the default list and
            // shows under Archiwalne.
            var rw = b.Dokument("RW", "MWG", k2);
            b.Pozycja(rw, boPoz.Towar, 500);
            b.Zatwierdz(rw);
            Assert.Equal(new[] { pzPoz }, Widok(kartyVi).Rows);
            Assert.Equal(new[] { boPoz }, Widok(kartyVi, c => { c.Get(out KarrtyKregowParams p); p.Stan = KarrtyKregowParams.StanKregu.Archiwalne; }).Rows);
        }

        [Fact]
        public void ListaDokumentow_ZDowodowDostawy_ZatwierdzaPokazujeIDrukujeEtykiety()
        {
            var b = new Baza();
            var blacha = b.Towar("BL.A", "m2", TypTowaru.Wyrób);
            var pozycje = new[] { b.Kontrahent("KOWALSKI"), b.Kontrahent("NOWAK") }.Select(k =>
            {
                var zo = b.Dokument("ZO", "MWG", k);
                var p = b.Pozycja(zo, blacha, 10, 30);
                b.Zatwierdz(zo);
                return p;
            }).ToArray();

            // Run on two order positions, the action makes one DD per order, each with that
            // order's contractor.
            var lista = (ListaDokumentow)b.Akcja("Dowód dostawy", pozycje);

            Assert.Same(b.Session, lista.ses);
            Assert.Equal(new[] { "DD", "DD" }, lista.Dokumenty.Select(d => d.Definicja.Symbol));
            Assert.Equal(pozycje.Select(p => p.Dokument.Kontrahent), lista.Dokumenty.Select(d => d.Kontrahent));
            // PozycjeDokumentu follows WybranyDokument and starts at the first document.
            Assert.Equal(lista.Dokumenty[0].Pozycje, (SubTable<PozycjaDokHandlowego>)lista.PozycjeDokumentu);
            Assert.Equal(lista.Dokumenty, (DokumentHandlowy[])lista.DrukujWszystkie().Context[typeof(DokumentHandlowy[])]);
            lista.WybranyDokument = lista.Dokumenty[1];
            Assert.Same(lista.Dokumenty[1], lista.PokazDokument());
            Assert.Equal(10, ((SubTable<PozycjaDokHandlowego>)lista.PozycjeDokumentu).Single().Ilosc.Value);

            // The label report uses a template found next to the test binaries and carries all the
            // documents in its context.
            var raport = lista.DrukujWszystkie();
            Assert.Equal("aspx/EtykietaWyrobu.aspx", raport.TemplateFileName);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(AppContext.BaseDirectory, raport.TemplateFileName)));
            Assert.Equal(lista.Dokumenty, (DokumentHandlowy[])raport.Context[typeof(DokumentHandlowy[])]);

            var dd = lista.Dokumenty.ToArray();
            var pusty = b.Dokument("DD", "MWG", dd[0].Kontrahent);
            // The empty DD is added twice. Approve-all then approves the two filled DD documents
            // and removes the empty one from the table.
            lista.Dodaj(pusty);
            lista.Dodaj(pusty);
            lista.ZatwierdzWszystkie();
            Assert.All(dd, d => Assert.Equal(StanDokumentuHandlowego.Zatwierdzony, d.Stan));
            Assert.Null(b.HM.DokHandlowe[pusty.ID]);

            // Each assignment to Kod appends to Kody, and Wyczysc empties the list.
            var kody = new ListaKodow { Kod = "ZO000000001" };
            kody.Kod = "DD000000002";
            Assert.Equal(new[] { "ZO000000001", "DD000000002" }, kody.Kody);
            kody.Wyczysc();
            Assert.Empty(kody.Kody);
        }

        /// <summary>
        /// Each type builds its own prefix and name from the same inputs. Coil and strip use width,
        /// thickness and colour in the code, and material, width, colour and zinc in the name.
        /// Flashing and sill use material and flashing width in cm. Accessories take the prefix
        /// from the bracketed part of the group. Services get US. alone.
        /// </summary>
        [Theory]
        [InlineData(Typ.Krąg, null, "KR.1250.0.50.RAL3009", "Kręgi Powlekane 1250 RAL3009 Z275")]
        [InlineData(Typ.Taśma, null, "TA.1250.0.50.RAL3009", "Taśma Powlekane 1250 RAL3009 Z275")]
        [InlineData(Typ.ObróbkaUsługa, null, "OU.Powlekane.25", "Obróbka dachowa Powlekane 25 cm")]
        [InlineData(Typ.Parapet, null, "PA.Powlekane.25", "Parapet Powlekane 25 cm")]
        [InlineData(Typ.Akcesoria, "\\Akcesoria\\Rynny[RY]", "RY.", "Rynny")]
        [InlineData(Typ.Usługi, null, "US.", "Usługi")]
        public void KodINazwa_WedlugTypuKartoteki(Typ typ, string grupa, string kod, string nazwa)
        {
            var b = new Baza();
            var t = b.Towar("", "szt");
            var form = Formularz(b, t);
            form.Typ = typ;
            form.Material = "Powlekane";
            form.Szerokosc = "1250";
            form.SzerokoscObrobki = "25";
            form.Grubosc = "0.50";
            form.Kolor = "RAL3009";
            form.Cynk = "Z275";
            if (grupa != null)
                form.Grupa = grupa;
            form.UzyjNazwy();
            Assert.Equal(kod, t.Kod);
            Assert.Equal(nazwa, t.Nazwa);
            if (typ == Typ.Akcesoria)
            {
                form.Kod2 = "ZLACZKA.RY.125"; // przyrostek z tekstem przedrostka
                // The prefix is added even when Kod2 already starts with its text, and Kod2 keeps
                // the value as it was entered.
                Assert.Equal("RY.ZLACZKA.RY.125", t.Kod);
                Assert.Equal("ZLACZKA.RY.125", form.Kod2);
            }
        }

        [Fact]
        public void KodWyrobu_FlagiKonfiguracji_MaterialHutaGatunekCynk_HutaTylkoDlaKregow()
        {
            var b = new Baza();
            var cfg = new CfgDachyConfigExtender { Session = b.Login.ConfigSession };
            cfg.UzywajMaterial = cfg.UzywajHute = cfg.UzywajGatuek = cfg.UzywajCynk = true;
            var krag = Krag(b);
            var wyrob = b.Towar("", "szt");
            var form = Formularz(b, wyrob);
            form.Typ = Typ.Blacha;
            form.Profil = Profil(b);
            form.SurowiecKrag = krag;
            // With all four flags on, the code gains PO for Powlekane before the thickness, and
            // the huta, gatunek and zinc parts after the colour.
            Assert.Equal("KR.1250.PO.0.50.RAL3009.ARC.S250.Z275", krag.Kod);
            Assert.Equal("BL.T18.PO.0.50.RAL3009.ARC.S250.Z275", wyrob.Kod);
            Assert.True(form.UzywajMaterial && form.UzywajHute && form.UzywajGatuek && form.UzywajCynk);

            // After UzywajHuteTylkoKregi is set and Kolor is set again, the product code is
            // rebuilt without the huta part. A product form no longer uses huta, but the coil form
            // still does.
            cfg.UzywajHuteTylkoKregi = true;
            form.Kolor = "RAL3009";
            Assert.Equal("BL.T18.PO.0.50.RAL3009.S250.Z275", wyrob.Kod);
            Assert.Same(krag, form.SurowiecKrag);
            Assert.False(Formularz(b, wyrob).UzywajHute);
            Assert.True(Formularz(b, krag).UzywajHute);
        }

        /// <summary>
        /// There is one case per profile unit. A coil with MbKg zero gives zero weight, while no
        /// coil at all falls back to the value noted on the first case.
        /// </summary>
        [Theory]
        [InlineData("m2", 0, 0, null, 4.14)] // bez kręgu 4,7 kg/mb
        [InlineData("m2", 0, 0, 0.0, 0.0)]
        [InlineData("mb", 4, 0, 4.0, 1.0)]
        [InlineData("szt", 4, 2000, 4.0, 2.0)]
        public void WagaWyrobu_WedlugJednostkiProfilu(string jm, int przelicznik, int dlugosc, double? mbKg, double waga)
        {
            var b = new Baza();
            var profil = Profil(b, "T18", jm);
            profil.Features["PrzelicznikPS"] = przelicznik;
            profil.Features["Dlugosc"] = dlugosc;
            var wyrob = b.Towar("", "szt");
            var form = Formularz(b, wyrob);
            form.Typ = Typ.Blacha;
            form.Profil = profil;
            if (mbKg != null)
                form.SurowiecKrag = Krag(b, "0.50", mbKg.Value);
            // The product takes the unit of its profile.
            Assert.Equal(jm, wyrob.Jednostka.Kod);
            Assert.Equal(waga, wyrob.MasaNetto.Value, 6);
        }
    }
}
