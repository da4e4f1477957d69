/*
 * Sets up a test fixture that loads the extension's assembly into the host, logs in as
 * Administrator with a configuration file read from the test output folder, and opens one session
 * that every helper uses. The helpers add contractors, goods, trade documents and their positions
 * to that session's tables. Document state changes go through a transaction opened from the
 * session and committed with CommitUI, so approval follows the same commit path as the user
 * interface. Test parallelization is turned off for the whole assembly, so fixtures from different
 * tests never run at the same time.
 */
using System;
using System.IO;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DachyExt.Tests
{
    /// <summary>What a test does as the host and a user: a new database from the configuration, master data, documents.</summary>
    public class Baza
    {
        /// <summary>
        /// The assembly holding ZmianaDokumentuService is loaded into the host first; only then
        /// does the login happen and the session get created.
        /// </summary>
        public Baza()
        {
            Host.Load(typeof(ZmianaDokumentuService).Assembly);
            Login = Konfiguracja.Zaloguj(Path.Combine(AppContext.BaseDirectory, "DachyExt.config.xml"), "Administrator");
            Session = Login.CreateSession(false, false);
        }

        public Login Login { get; }
        public Session Session { get; }
        /// <summary>
        /// Both properties build a new object on every read, so a value set on one Cx is not
        /// visible through the next read of Cx.
        /// </summary>
        public HandelModule HM => HandelModule.GetInstance(Session);
        public Context Cx => new Context(Session);

        public Magazyn Magazyn(string symbol) => MagazynyModule.GetInstance(Session).Magazyny.WgSymbol[symbol];

        /// <summary>
        /// The code also serves as the name. Every contractor gets the same default NIP unless one
        /// is passed in.
        /// </summary>
        public Kontrahent Kontrahent(string kod, StatusPodmiotu status = StatusPodmiotu.Firma, string nip = "5260250274")
        {
            var k = new Kontrahent { Kod = kod, Nazwa = kod, NIP = nip, StatusPodmiotu = status };
            CRMModule.GetInstance(Session).Kontrahenci.AddRow(k);
            return k;
        }

        /// <summary>
        /// The code also serves as the name. The unit is looked up by its code and assigned only
        /// after the row has been added.
        /// </summary>
        public Towar Towar(string kod, string jednostka, TypTowaru typ = TypTowaru.Towar)
        {
            var t = new Towar { Kod = kod, Nazwa = kod, Typ = typ };
            var tm = TowaryModule.GetInstance(Session);
            tm.Towary.AddRow(t);
            t.Jednostka = tm.Jednostki.WgKodu[jednostka];
            return t;
        }

        /// <summary>
        /// The definition and the warehouse are set before AddRow, and the contractor only after
        /// it; a null contractor is allowed, as the MM in the tests shows.
        /// </summary>
        public DokumentHandlowy Dokument(string symbol, string magazyn, Kontrahent kontrahent)
        {
            var d = new DokumentHandlowy { Definicja = HM.DefDokHandlowych.WgSymbolu[symbol], Magazyn = Magazyn(magazyn) };
            HM.DokHandlowe.AddRow(d);
            d.Kontrahent = kontrahent;
            return d;
        }

        /// <summary>
        /// The quantity uses the unit code of the goods, so the goods must already have a
        /// Jednostka. A price of 0 leaves Cena as the document fills it in, instead of setting it
        /// to zero.
        /// </summary>
        public PozycjaDokHandlowego Pozycja(DokumentHandlowy d, Towar towar, double ilosc, double cena = 0)
        {
            var p = new PozycjaDokHandlowego(d);
            HM.PozycjeDokHan.AddRow(p);
            p.Towar = towar;
            p.Ilosc = new Quantity(ilosc, towar.Jednostka.Kod);
            if (cena != 0)
                p.Cena = new DoubleCy(cena);
            return p;
        }

        public void Zatwierdz(DokumentHandlowy d) => Stan(d, StanDokumentuHandlowego.Zatwierdzony);

        /// <summary>
        /// The transaction comes from Session.Logout(true) and is disposed after CommitUI.
        /// </summary>
        public void Stan(DokumentHandlowy d, StanDokumentuHandlowego stan)
        {
            using (ITransaction t = Session.Logout(true))
            {
                d.Stan = stan;
                t.CommitUI();
            }
        }

        /// <summary>Goods received into a warehouse by an approved PZ; gives its position (the lot).</summary>
        public PozycjaDokHandlowego Przyjmij(Towar towar, string magazyn, double ilosc, double cena = 10)
        {
            // The supplier code joins the goods ID and the warehouse symbol; for example, goods ID
            // 12 received into MWG gives DOST12MWG.
            var pz = Dokument("PZ", magazyn, Kontrahent("DOST" + towar.ID + magazyn));
            var p = Pozycja(pz, towar, ilosc, cena);
            Zatwierdz(pz);
            return p;
        }

        /// <summary>
        /// Runs the host action with that caption on a fresh context, passes rows as the selection
        /// and returns whatever the action returns.
        /// </summary>
        public object Akcja(string caption, params Row[] rows) => Host.RunAction(caption, Cx, rows);

        /// <summary>
        /// Total stock of the goods in the named warehouse, as reported by StanMagazynuWorker.
        /// </summary>
        public Quantity Stan(Towar towar, string magazyn) => new StanMagazynuWorker { Towar = towar, Magazyn = Magazyn(magazyn) }.StanRazem;
    }
}
