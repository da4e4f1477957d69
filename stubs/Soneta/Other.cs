// Stand-in for the smaller parts of enova365 that src/ calls: contractors (Soneta.CRM) and the EU VIES check,
// tasks (Soneta.Zadania), the operator and application (Soneta.Business.App), dictionaries (Soneta.Business.Db),
// the configuration tree (Soneta.Config), trade settings (Soneta.Handel.Config), attributes (Soneta.Tools, Soneta.Types).
// A plain stand-in written from the callers in src/; not Soneta's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.Magazyny;

namespace Soneta.CRM
{
    public enum RodzajPodmiotu
    {
        Krajowy = 0, WspolnotaEuropejska = 1
    }

    public class Adres
    {
        public string Ulica { get; set; } = "";
        public string Miejscowosc { get; set; } = "";
        public string KodPocztowy { get; set; } = "";
        public string Telefon { get; set; } = "";

        public override string ToString() => (Ulica + ", " + KodPocztowy + " " + Miejscowosc).Trim(' ', ',');
        public static implicit operator string(Adres a) => a?.ToString();
    }

    public class Kontakt
    {
        public string TelefonKomorkowy { get; set; } = "";
    }

    public class Kontrahent : Row
    {
        public string Kod { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public string NIP { get; set; } = "";
        public Adres Adres { get; } = new Adres();
        public Kontakt Kontakt { get; } = new Kontakt();
        public StatusPodmiotu StatusPodmiotu { get; set; }
        public RodzajPodmiotu RodzajPodmiotu { get; set; }
        public bool JestIncydentalny { get; set; }
        public override string ToString() => Kod;
    }

    public class Lokalizacja : Row
    {
        public Kontrahent Kontrahent { get; set; }
        public string Nazwa { get; set; } = "";
        public Adres Adres { get; } = new Adres();
    }

    public class KontaktOsoba : Row
    {
        public Kontrahent Kontrahent { get; set; }
        public string Imie { get; set; } = "";
        public string Nazwisko { get; set; } = "";
        public string Stanowisko { get; set; } = "";
        public Adres Adres { get; } = new Adres();
        public Kontakt Kontakt { get; } = new Kontakt();
    }

    public class CRMModule : Module
    {
        private CRMModule(Session session) : base(session)
        {
            Kontrahenci = new KontrahentTable(session);
            Lokalizacje = new Table<Lokalizacja>(session, "Lokalizacje");
            KontaktyOsoby = new Table<KontaktOsoba>(session, "KontaktyOsoby");
        }

        public static CRMModule GetInstance(ISessionable s)
        {
            return Instance(s, x => new CRMModule(x));
        }

        public KontrahentTable Kontrahenci { get; }
        public Table<Lokalizacja> Lokalizacje { get; }
        public Table<KontaktOsoba> KontaktyOsoby { get; }

        public class KontrahentTable : Table<Kontrahent>
        {
            public KontrahentTable(Session s) : base(s, "Kontrahenci")
            {
                WgKodu = new UniqueKey<Kontrahent>(s, "Kontrahenci", "Kod");
            }

            public UniqueKey<Kontrahent> WgKodu { get; }
        }
    }

    /// <summary>Stands in for the EU VIES service (can't be had here): checks the contractor's tax number (NIP
    /// checksum) and throws where it is wrong.</summary>
    public class DaneZViesWorker
    {
        [Context]
        public Kontrahent Kontrahent { get; set; }

        public void DaneZVies()
        {
            // Non-digits are dropped before the length test, so dashes or spaces in the NIP do not
            // matter, and a null contractor or NIP becomes an empty string that fails the test.
            // The first nine digits are weighted and summed, and the remainder mod 11 must equal
            // the tenth digit, so a remainder of 10 always fails. No service is contacted and
            // nothing is written to the contractor: the method either returns or throws.
            string nip = new string((Kontrahent?.NIP ?? "").Where(char.IsDigit).ToArray());
            int[] w = { 6, 5, 7, 2, 3, 4, 5, 6, 7 };
            if (nip.Length != 10)
                throw new InvalidOperationException("Nieprawidłowy NIP: " + Kontrahent?.NIP);
            int sum = 0;
            for (int i = 0; i < 9; i++)
                sum += (nip[i] - '0') * w[i];
            if (sum % 11 != nip[9] - '0')
                throw new InvalidOperationException("Nieprawidłowy NIP: " + Kontrahent.NIP);
        }
    }
}

namespace Soneta.Core
{
    public enum StatusPodmiotu
    {
        Firma = 0, Finalny = 1
    }
}

namespace Soneta.Zadania
{
    public enum RodzajZadania
    {
        Zadanie = 0, SzablonRealizacjiZadania = 1
    }

    public class DefinicjaZadania : Row
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public override string ToString() => Symbol;
    }

    public class Zadanie : Row
    {
        public DefinicjaZadania Definicja { get; set; }
        public string Nazwa { get; set; } = "";
        public RodzajZadania Rodzaj { get; set; }
        public ZadaniaModule Module => ZadaniaModule.GetInstance(Session);
        public SubTable<DokumentCRM> DokumentyCRM => Module.DokumentyCRM.WgZadanie[this];
    }

    /// <summary>A document attached to a task.</summary>
    public class DokumentCRM : Row
    {
        public Row Dokument { get; set; }
        public Zadanie Zadanie { get; set; }
    }

    public class ZadaniaModule : Module
    {
        private ZadaniaModule(Session session) : base(session)
        {
            Zadania = new ZadanieTable(session);
            DefZadan = new DefZadanTable(session);
            DokumentyCRM = new DokumentCRMTable(session);
        }

        public static ZadaniaModule GetInstance(ISessionable s)
        {
            return Instance(s, x => new ZadaniaModule(x));
        }

        public ZadanieTable Zadania { get; }
        public DefZadanTable DefZadan { get; }
        public DokumentCRMTable DokumentyCRM { get; }

        public class ZadanieTable : Table<Zadanie>
        {
            public ZadanieTable(Session s) : base(s, "Zadania")
            {
                WgDefinicja = new Key<Zadanie>(s, "Zadania", "Definicja");
            }

            public Key<Zadanie> WgDefinicja { get; }
        }

        public class DefZadanTable : Table<DefinicjaZadania>
        {
            public DefZadanTable(Session s) : base(s, "DefZadan")
            {
                WgSymbolu = new UniqueKey<DefinicjaZadania>(s, "DefZadan", "Symbol");
            }

            public UniqueKey<DefinicjaZadania> WgSymbolu { get; }
        }

        public class DokumentCRMTable : Table<DokumentCRM>
        {
            public DokumentCRMTable(Session s) : base(s, "DokumentyCRM")
            {
                WgZadanie = new Key<DokumentCRM>(s, "DokumentyCRM", "Zadanie");
            }

            public Key<DokumentCRM> WgZadanie { get; }
        }
    }
}

namespace Soneta.Business.App
{
    public class Operator
    {
        public Operator(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public override string ToString() => Name;
    }

    public class BusApplication
    {
        public static BusApplication Instance { get; } = new BusApplication();
        public bool Is365 => false;
    }
}

namespace Soneta.Business.Db
{
    public class DictionaryItem
    {
        public string Category { get; set; } = "";
        public string Value { get; set; } = "";
        public string Path { get; set; } = "";
        public override string ToString() => Value;
    }

    public class DictionaryTable
    {
        private readonly Database db;

        internal DictionaryTable(Database db)
        {
            this.db = db;
        }

        private List<DictionaryItem> Items
        {
            get
            {
                if (!db.Items.TryGetValue("Dictionary", out object o))
                    db.Items["Dictionary"] = o = new List<DictionaryItem>();
                return (List<DictionaryItem>)o;
            }
        }

        public void Add(string category, string value)
        {
            Items.Add(new DictionaryItem { Category = category, Value = value, Path = value });
        }

        public string[] GetValues(string category)
        {
            return Items.Where(i => i.Category == category).Select(i => i.Value).ToArray();
        }

        public IEnumerable<DictionaryItem> this[RowCondition rc] => Items.Where(rc.Check).ToList();

        public DictionaryTable WgDataContext => this;
    }

    public class BusinessModule : Module
    {
        private BusinessModule(Session session) : base(session)
        {
            Dictionary = new DictionaryTable(session.Database);
        }

        public static BusinessModule GetInstance(ISessionable s)
        {
            return Instance(s, x => new BusinessModule(x));
        }

        public DictionaryTable Dictionary { get; }
    }
}

namespace Soneta.Config
{
    public enum CfgNodeType
    {
        Node, Leaf
    }

    public enum AttributeType
    {
        _string, _boolean, _percent
    }

    public class CfgAttribute
    {
        public string Name { get; set; }
        public AttributeType Type { get; set; }
        public object Value { get; set; }
    }

    public class CfgNode
    {
        private readonly List<CfgNode> nodes = new List<CfgNode>();
        private readonly List<CfgAttribute> attributes = new List<CfgAttribute>();

        public string Name { get; set; }
        public CfgNodeType Type { get; set; }

        public CfgNode FindSubNode(string name, bool create)
        {
            return nodes.FirstOrDefault(n => n.Name == name) ?? (create ? AddNode(name, CfgNodeType.Node) : null);
        }

        public CfgNode AddNode(string name, CfgNodeType type)
        {
            var n = new CfgNode { Name = name, Type = type };
            nodes.Add(n);
            return n;
        }

        public CfgAttribute FindAttribute(string name, bool create)
        {
            return attributes.FirstOrDefault(a => a.Name == name) ?? (create ? AddAttribute(name, AttributeType._string, null) : null);
        }

        public CfgAttribute AddAttribute(string name, AttributeType type, object value)
        {
            var a = new CfgAttribute { Name = name, Type = type, Value = value };
            attributes.Add(a);
            return a;
        }
    }

    /// <summary>The configuration tree of the database.</summary>
    public class CfgManager
    {
        public CfgManager(Session session)
        {
            var db = session.Database;
            if (!db.Items.TryGetValue("CfgRoot", out object root))
                db.Items["CfgRoot"] = root = new CfgNode { Name = "Root" };
            Root = (CfgNode)root;
        }

        public CfgNode Root { get; }
    }
}

namespace Soneta.Handel.Config
{
    public class UstawieniaHandloweWorker
    {
        private readonly Session session;

        public UstawieniaHandloweWorker(Session session)
        {
            this.session = session;
        }

        /// <summary>The standard warehouse named by the configuration.</summary>
        public Magazyn StandardowyMagazyn
        {
            get
            {
                session.Database.Items.TryGetValue("StandardowyMagazyn", out object symbol);
                return MagazynyModule.GetInstance(session).Magazyny.WgSymbol[(string)symbol ?? "MWG"];
            }
        }
    }
}

namespace Soneta.Tools
{
    [AttributeUsage(AttributeTargets.All)]
    public class PriorityAttribute : Attribute
    {
        public PriorityAttribute(int priority)
        {
            Priority = priority;
        }

        public int Priority { get; }
    }
}

namespace Soneta.Types
{
    [AttributeUsage(AttributeTargets.All)]
    public class CaptionAttribute : Attribute
    {
        public CaptionAttribute(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; }
    }
}
