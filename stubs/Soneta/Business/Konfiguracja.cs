// Stand-in for enova365's database set-up: makes a new in-memory database from the extension's configuration file
// (warehouses, units, document and relation definitions, task definitions, features, dictionaries).
// A plain stand-in written from the callers in src/; not Soneta's code.
using System;
using System.Linq;
using System.Xml.Linq;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Zadania;

namespace Soneta.Business
{
    public static class Konfiguracja
    {
        /// <summary>A new database from the configuration file, and a login on it for the operator.</summary>
        public static Login Zaloguj(string path, string operatorName)
        {
            var db = new Database();
            var login = new Login(db, new Operator(operatorName));
            var s = login.CreateSession(false, true);
            var root = XDocument.Load(path).Root;
            db.Items["StandardowyMagazyn"] = (string)root.Attribute("StandardowyMagazyn") ?? "MWG";

            foreach (var c in root.Elements("Cecha"))
                db.DeclareFeature((string)c.Attribute("Tabela"), (string)c.Attribute("Nazwa"), TypCechy((string)c.Attribute("Typ")));

            var mm = MagazynyModule.GetInstance(s);
            foreach (var e in root.Elements("Magazyn"))
                mm.Magazyny.AddRow(new Magazyn { Symbol = (string)e.Attribute("Symbol"), Nazwa = (string)e.Attribute("Nazwa") ?? "" });

            var tm = TowaryModule.GetInstance(s);
            foreach (var e in root.Elements("Jednostka"))
                tm.Jednostki.AddRow(new Jednostka { Kod = (string)e.Attribute("Kod"), Nazwa = (string)e.Attribute("Nazwa") ?? "" });

            var hm = HandelModule.GetInstance(s);
            foreach (var e in root.Elements("Definicja"))
            {
                hm.DefDokHandlowych.AddRow(new DefDokHandlowego
                {
                    Symbol = (string)e.Attribute("Symbol"),
                    Nazwa = (string)e.Attribute("Nazwa") ?? "",
                    Kategoria = (KategoriaHandlowa)Enum.Parse(typeof(KategoriaHandlowa), (string)e.Attribute("Kategoria") ?? "Inna"),
                    KierunekMagazynu = (KierunekMagazynu)Enum.Parse(typeof(KierunekMagazynu), (string)e.Attribute("Kierunek") ?? "Brak"),
                    Korekta = (bool?)e.Attribute("JestKorekta") ?? false
                });
            }
            foreach (var e in root.Elements("Definicja").Where(x => x.Attribute("Korekta") != null))
                hm.DefDokHandlowych.WgSymbolu[(string)e.Attribute("Symbol")].DefinicjaKorekty = hm.DefDokHandlowych.WgSymbolu[(string)e.Attribute("Korekta")];

            // definitions without an ID get numbers past the IDs the file gives, so none is given twice
            db.NextId["DefRelHandlowych"] = root.Elements("Relacja").Select(e => (int?)e.Attribute("ID") ?? 0).DefaultIfEmpty(0).Max();
            foreach (var e in root.Elements("Relacja"))
            {
                var d = new DefRelacjiHandlowej
                {
                    Nadrzedna = Def(hm, (string)e.Attribute("Nadrzedna")),
                    Typ = (TypRelacjiHandlowej)Enum.Parse(typeof(TypRelacjiHandlowej), (string)e.Attribute("Typ") ?? "Handlowa"),
                    Blokada = (bool?)e.Attribute("Blokada") ?? false
                };
                d.ZNadrzednego.Nazwa = (string)e.Attribute("Nazwa") ?? "";
                d.ZPodrzednego.Nazwa = (string)e.Attribute("NazwaPodrzednego") ?? d.ZNadrzednego.Nazwa;
                foreach (var sym in ((string)e.Attribute("Podrzedne")).Split(',').Select(x => x.Trim()))
                    d.Podrzedne.Add(Def(hm, sym));
                hm.DefRelHandlowych.AddRow(d);
                if (e.Attribute("ID") != null)
                    d.ID = (int)e.Attribute("ID");
            }

            var zm = ZadaniaModule.GetInstance(s);
            foreach (var e in root.Elements("DefZadania"))
                zm.DefZadan.AddRow(new DefinicjaZadania { Symbol = (string)e.Attribute("Symbol"), Nazwa = (string)e.Attribute("Nazwa") ?? "" });

            var dict = BusinessModule.GetInstance(s).Dictionary;
            foreach (var e in root.Elements("Slownik"))
                foreach (var v in ((string)e.Attribute("Wartosci")).Split(';'))
                    dict.Add((string)e.Attribute("Kategoria"), v);
            return login;
        }

        private static DefDokHandlowego Def(HandelModule hm, string symbol)
        {
            return hm.DefDokHandlowych.WgSymbolu[symbol] ?? throw new ArgumentException("Brak definicji " + symbol + " w konfiguracji");
        }

        private static Type TypCechy(string name)
        {
            switch (name)
            {
                case "string": return typeof(string);
                case "int": return typeof(int);
                case "double": return typeof(double);
                case "bool": return typeof(bool);
                case "decimal": return typeof(decimal);
            }
            var t = typeof(Konfiguracja).Assembly.GetTypes().FirstOrDefault(x => x.Name == name && x.IsPublic);
            return t ?? throw new ArgumentException("Nieznany typ cechy " + name);
        }
    }
}
