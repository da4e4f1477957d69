// The host's part, as enova365 plays it for DachyExt: a new database from the shipped configuration, the extension
// loaded from its assembly, a little master data a user enters, and the order shortcut "Faktura" started by its caption.
using System;
using System.IO;
using System.Reflection;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            string katalog = AppContext.BaseDirectory;
            // Both the configuration and DachyExt.dll are looked for in the directory of the
            // running program, so they have to sit next to it. The login is made as Administrator.
            Login login = Konfiguracja.Zaloguj(Path.Combine(katalog, "DachyExt.config.xml"), "Administrator");
            // The extension assembly is loaded before the session is made and before RunAction
            // looks the action up by its caption.
            Host.Load(Assembly.LoadFrom(Path.Combine(katalog, "DachyExt.dll")));

            using (Session session = login.CreateSession(false, false))
            {
                HandelModule hm = HandelModule.GetInstance(session);
                Magazyn mh = MagazynyModule.GetInstance(session).Magazyny.WgSymbol["MH"];
                // The contractors and the good are built outside the transaction and are added to
                // their tables only inside it.
                Kontrahent kontrahent = new Kontrahent { Kod = "KOWALSKI", Nazwa = "Kowalski Dachy sp. z o.o.", NIP = "5260250274", StatusPodmiotu = StatusPodmiotu.Firma };
                Kontrahent dostawca = new Kontrahent { Kod = "BLACHPOL", Nazwa = "Blachpol S.A.", NIP = "7740001454", StatusPodmiotu = StatusPodmiotu.Firma };
                Towar rynna = new Towar { Kod = "RY.125", Nazwa = "Rynna 125 mm", Typ = TypTowaru.Towar };
                using (ITransaction t = session.Logout(true))
                {
                    CRMModule.GetInstance(session).Kontrahenci.AddRow(dostawca);
                    CRMModule.GetInstance(session).Kontrahenci.AddRow(kontrahent);
                    TowaryModule.GetInstance(session).Towary.AddRow(rynna);
                    // The unit is set after the good is added, and it has to be set before
                    // Dokument runs, because Dokument reads towar.Jednostka.Kod for each
                    // position's quantity.
                    rynna.Jednostka = TowaryModule.GetInstance(session).Jednostki.WgKodu["szt"];
                    t.CommitUI();
                }

                // A PZ receives 10 units at 20 into warehouse MH. A ZO then orders 4 units at 35
                // from warehouse MWG for the customer. Both are approved before the action runs.
                DokumentHandlowy pz = Dokument(hm, "PZ", mh, dostawca, rynna, 10, 20);
                DokumentHandlowy zo = Dokument(hm, "ZO", MagazynyModule.GetInstance(session).Magazyny.WgSymbol["MWG"], kontrahent, rynna, 4, 35);
                Drukuj(pz);
                Drukuj(zo);

                // The approved order is passed to the action as its argument. The result is cast
                // to a trade document, so any other result throws InvalidCastException.
                DokumentHandlowy faktura = (DokumentHandlowy)Host.RunAction("Faktura", new Context(session), zo);

                Console.WriteLine("Akcja \"Faktura\" na " + zo + ":");
                // The warehouse document that the invoice has as its superior under the relation
                // "Magazynowy" is printed before the invoice itself.
                Drukuj(faktura.Nadrzędne["Magazynowy"].Dokument);
                Drukuj(faktura);
                // The stock of the gutter in MH is printed last, after the action has run.
                Console.WriteLine("Stan " + rynna.Kod + " w " + mh + ": " + new StanMagazynuWorker { Towar = rynna, Magazyn = mh }.StanRazem);
            }
        }

        /// <summary>A document with one position, approved, as a user enters it.</summary>
        private static DokumentHandlowy Dokument(HandelModule hm, string symbol, Magazyn magazyn, Kontrahent kontrahent, Towar towar, double ilosc, double cena)
        {
            // The definition is looked up by the symbol it is given. The definition and the
            // warehouse are set on the new document before the row is added.
            DokumentHandlowy dok = new DokumentHandlowy { Definicja = hm.DefDokHandlowych.WgSymbolu[symbol], Magazyn = magazyn };
            using (ITransaction t = hm.Session.Logout(true))
            {
                hm.DokHandlowe.AddRow(dok);
                dok.Kontrahent = kontrahent;
                // The position is constructed for the document that was added just above, and it
                // is added to the positions table before its good, quantity and price are set.
                PozycjaDokHandlowego poz = new PozycjaDokHandlowego(dok);
                hm.PozycjeDokHan.AddRow(poz);
                poz.Towar = towar;
                poz.Ilosc = new Quantity(ilosc, towar.Jednostka.Kod);
                poz.Cena = new DoubleCy(cena);
                t.CommitUI();
            }
            // Approval runs in a separate transaction, after the entry with its position has been
            // committed.
            using (ITransaction t = hm.Session.Logout(true))
            {
                dok.Stan = StanDokumentuHandlowego.Zatwierdzony;
                t.CommitUI();
            }
            return dok;
        }

        /// <summary>
        /// Prints a header line with the warehouse, contractor and state, then one indented line
        /// per position with its number, good code, quantity and value.
        /// </summary>
        private static void Drukuj(DokumentHandlowy dok)
        {
            Console.WriteLine(dok + "  magazyn " + dok.Magazyn + ", kontrahent " + dok.Kontrahent + ", " + dok.Stan);
            foreach (PozycjaDokHandlowego poz in dok.Pozycje)
                Console.WriteLine("    " + poz.Lp + ". " + poz.Towar.Kod + "  " + poz.Ilosc + "  wartość " + poz.WartoscCy);
        }
    }
}
