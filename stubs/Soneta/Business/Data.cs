// Stand-in for enova365's data layer (Soneta.Business): one in-memory database per login, sessions, transactions,
// rows, tables, keys, sub-tables, views and features. Written from the callers in src/; not Soneta's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Soneta.Business
{
    public interface ISessionable
    {
        Session Session { get; }
    }

    public interface ITransaction : IDisposable
    {
        void Commit();
        /// <summary>
        /// Commit and CommitUI do nothing in this stub, and a transaction disposed without them
        /// keeps every change, since rows go straight into the in-memory tables; in enova365
        /// uncommitted changes are rolled back.
        /// </summary>
        void CommitUI();
    }

    /// <summary>The database: every table's rows, the feature declarations and the configuration.</summary>
    public class Database
    {
        internal readonly Dictionary<string, List<Row>> Tables = new Dictionary<string, List<Row>>();
        internal readonly Dictionary<string, int> NextId = new Dictionary<string, int>();
        internal readonly Dictionary<string, Dictionary<string, Type>> FeatureTypes = new Dictionary<string, Dictionary<string, Type>>();
        internal readonly Dictionary<Type, string> TableNames = new Dictionary<Type, string>();
        public readonly Dictionary<string, object> Items = new Dictionary<string, object>();

        public string Name { get; set; } = "DachyExt";

        internal List<Row> Rows(string table)
        {
            if (!Tables.TryGetValue(table, out List<Row> list))
                Tables[table] = list = new List<Row>();
            return list;
        }

        public void DeclareFeature(string table, string name, Type type)
        {
            if (!FeatureTypes.TryGetValue(table, out var d))
                FeatureTypes[table] = d = new Dictionary<string, Type>();
            d[name] = type;
        }

        internal Type FeatureType(string table, string name)
        {
            if (table != null && FeatureTypes.TryGetValue(table, out var d) && d.TryGetValue(name, out Type t))
                return t;
            return null;
        }

        internal string TableOf(Type rowType)
        {
            for (Type t = rowType; t != null; t = t.BaseType)
                if (TableNames.TryGetValue(t, out string name))
                    return name;
            return null;
        }
    }

    public class Login
    {
        private Session configSession;

        public Login(Database database, Soneta.Business.App.Operator op)
        {
            Database = database;
            Operator = op;
        }

        public Database Database { get; }
        public Soneta.Business.App.Operator Operator { get; set; }

        public Session CreateSession()
        {
            return CreateSession(false, false);
        }

        /// <summary>
        /// In this stub readOnly is stored but never checked, so rows can be added and changed in a
        /// read-only session; enova365 refuses changes in such a session.
        /// </summary>
        public Session CreateSession(bool readOnly, bool config)
        {
            return new Session(this, readOnly, config);
        }

        public Session CreateSession(bool readOnly, bool config, string name)
        {
            return new Session(this, readOnly, config);
        }

        public Session ConfigSession
        {
            get
            {
                if (configSession == null)
                    configSession = new Session(this, false, true);
                return configSession;
            }
        }
    }

    public class Session : ISessionable, IDisposable
    {
        internal readonly Dictionary<Type, object> Modules = new Dictionary<Type, object>();

        public Session(Login login, bool readOnly, bool config)
        {
            Login = login;
            ReadOnly = readOnly;
            Config = config;
        }

        public Login Login { get; }
        public bool ReadOnly { get; }
        public bool Config { get; }
        public Database Database => Login.Database;
        Session ISessionable.Session => this;

        public event EventHandler Changed;

        public ITransaction Logout(bool editMode)
        {
            return new Transaction();
        }

        /// <summary>
        /// Does nothing in this stub; in enova365 Save writes the session's changes to the
        /// database.
        /// </summary>
        public void Save()
        {
        }

        public void InvokeChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Services the host offers to the session (the relations service and those registered).</summary>
        public object GetService(Type type)
        {
            return Host.GetService(this, type);
        }

        public T GetModule<T>(Func<Session, T> create)
        {
            if (!Modules.TryGetValue(typeof(T), out object m))
                Modules[typeof(T)] = m = create(this);
            return (T)m;
        }

        public void Dispose()
        {
        }

        private class Transaction : ITransaction
        {
            public void Commit() { }
            public void CommitUI() { }
            public void Dispose() { }
        }

        internal static Session Of(ISessionable s)
        {
            return s?.Session;
        }
    }

    /// <summary>Base of every module: a session-bound set of tables.</summary>
    public abstract class Module : ISessionable
    {
        protected Module(Session session)
        {
            Session = session;
        }

        public Session Session { get; }

        protected static T Instance<T>(ISessionable s, Func<Session, T> create) where T : Module
        {
            return s.Session.GetModule(create);
        }
    }

    /// <summary>A row: ID (positive once added), Guid, features and the session it was added in.</summary>
    public abstract class Row : ISessionable
    {
        private FeatureCollection features;
        internal Dictionary<string, object> FeatureValues = new Dictionary<string, object>();
        internal string TableName;

        public int ID { get; internal set; }
        public Guid Guid { get; internal set; } = Guid.NewGuid();
        public virtual Session Session { get; internal set; }
        public bool IsLive => ID > 0;

        public FeatureCollection Features => features ??= new FeatureCollection(this);

        /// <summary>A property by name, failing that a feature.</summary>
        public object this[string name]
        {
            get
            {
                var p = GetType().GetProperty(name);
                if (p != null)
                    return p.GetValue(this);
                return Features[name];
            }
            set
            {
                var p = GetType().GetProperty(name);
                if (p != null && p.CanWrite)
                    p.SetValue(this, value);
                else
                    Features[name] = value;
            }
        }

        public virtual void Delete()
        {
            if (Session == null)
                return;
            OnDeleting();
            Session.Database.Rows(TableName).Remove(this);
            OnDeleted();
        }

        /// <summary>Called once the row is in its table.</summary>
        protected internal virtual void OnAdded()
        {
        }

        /// <summary>Called before the row leaves its table.</summary>
        protected internal virtual void OnDeleting()
        {
        }

        /// <summary>Called when the row has left its table (children go with it).</summary>
        protected internal virtual void OnDeleted()
        {
        }

        public override string ToString()
        {
            return GetType().Name + ":" + ID;
        }
    }

    public class FeatureCollection
    {
        private readonly Row row;

        internal FeatureCollection(Row row)
        {
            this.row = row;
        }

        private Type Declared(string name)
        {
            var db = row.Session?.Database;
            if (db == null)
                return null;
            return db.FeatureType(row.TableName ?? db.TableOf(row.GetType()), name);
        }

        public object this[string name]
        {
            get
            {
                if (row.FeatureValues.TryGetValue(name, out object v))
                    return v;
                return DefaultOf(Declared(name));
            }
            set
            {
                Type t = Declared(name);
                if (t != null && value != null && !t.IsInstanceOfType(value))
                    value = Convert.ChangeType(value, t);
                if (value == null || Equals(value, DefaultOf(t)))
                    row.FeatureValues.Remove(name);
                else
                    row.FeatureValues[name] = value;
            }
        }

        /// <summary>A dated feature: the value of the day (the stand-in keeps one value).</summary>
        public object this[string name, Soneta.Types.Date date]
        {
            get { return row.FeatureValues.TryGetValue(name, out object v) ? v : null; }
            set { this[name] = value; }
        }

        public bool Contains(string name)
        {
            return row.FeatureValues.ContainsKey(name);
        }

        internal static object DefaultOf(Type t)
        {
            if (t == null)
                return null;
            if (t == typeof(string))
                return "";
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            return null;
        }
    }

    /// <summary>Rows of a table, or of a part of it.</summary>
    public abstract class SubTable : IEnumerable
    {
        public int Count => Rows().Count();

        protected abstract IEnumerable<Row> Rows();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Rows().GetEnumerator();
        }
    }

    /// <summary>Rows of a table (or a part of one) that pass a condition.</summary>
    public class SubTable<T> : SubTable, IEnumerable<T> where T : Row
    {
        protected readonly Session session;
        protected readonly string table;
        protected readonly RowCondition condition;

        public SubTable(Session session, string table, RowCondition condition)
        {
            this.session = session;
            this.table = table;
            this.condition = condition;
        }

        public Session Session => session;

        protected IEnumerable<T> All()
        {
            return session.Database.Rows(table).OfType<T>().ToList();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return All().Where(r => condition == null || condition.Check(r)).GetEnumerator();
        }

        protected override IEnumerable<Row> Rows()
        {
            return this;
        }

        public new int Count => this.Count();
        public bool IsEmpty => !this.Any();

        public T GetFirst()
        {
            return this.FirstOrDefault();
        }

        public T GetNext(params object[] args)
        {
            return this.FirstOrDefault();
        }

        public T GetLast()
        {
            return this.LastOrDefault();
        }

        public SubTable<T> this[RowCondition rc] => new SubTable<T>(session, table, condition & rc);

        public View CreateView()
        {
            return new View(this.Cast<Row>, condition) { RowType = typeof(T) };
        }

        public T[] ToArray()
        {
            return Enumerable.ToArray(this);
        }

        internal RowCondition Condition => condition;
    }

    /// <summary>A key of a table over one or more fields (dotted paths).</summary>
    public class Key<T> : SubTable<T> where T : Row
    {
        protected readonly string[] fields;

        public Key(Session session, string table, params string[] fields) : base(session, table, null)
        {
            this.fields = fields;
        }

        protected RowCondition Match(object[] values)
        {
            RowCondition rc = null;
            for (int i = 0; i < values.Length && i < fields.Length; i++)
                rc &= new FieldCondition.Equal(fields[i], values[i]);
            return rc;
        }

        public SubTable<T> this[object value] => value is RowCondition rc ? this[rc] : new SubTable<T>(session, table, Match(new[] { value }));
        public SubTable<T> this[object v1, object v2] => new SubTable<T>(session, table, Match(new[] { v1, v2 }));
        public new SubTable<T> this[RowCondition rc] => base[rc];
    }

    /// <summary>A unique key: a value gives the row (or null), a condition a sub-table.</summary>
    public class UniqueKey<T> : SubTable<T> where T : Row
    {
        protected readonly string[] fields;

        public UniqueKey(Session session, string table, params string[] fields) : base(session, table, null)
        {
            this.fields = fields;
        }

        private T Find(object[] values)
        {
            RowCondition rc = null;
            for (int i = 0; i < values.Length && i < fields.Length; i++)
                rc &= new FieldCondition.Equal(fields[i], values[i]);
            return base[rc].FirstOrDefault();
        }

        public T this[string value] => Find(new object[] { value });
        public T this[object v1, object v2] => Find(new[] { v1, v2 });
        public new SubTable<T> this[RowCondition rc] => base[rc];
    }

    /// <summary>A whole table.</summary>
    public class Table<T> : SubTable<T> where T : Row
    {
        public Table(Session session, string table) : base(session, table, null)
        {
            Type t = typeof(T);
            if (!session.Database.TableNames.ContainsKey(t))
                session.Database.TableNames[t] = table;
        }

        public string Name => table;

        public T this[int id] => All().FirstOrDefault(r => r.ID == id);
        public T this[Guid guid] => All().FirstOrDefault(r => r.Guid == guid);

        public virtual void AddRow(T row)
        {
            Database db = session.Database;
            db.NextId.TryGetValue(table, out int id);
            db.NextId[table] = ++id;
            row.ID = id;
            row.Session = session;
            row.TableName = table;
            db.Rows(table).Add(row);
            row.OnAdded();
        }

        public void AddRow(Row row)
        {
            AddRow((T)row);
        }
    }

    /// <summary>A list the host shows: the rows of its source that pass Condition.</summary>
    public class View : IEnumerable
    {
        private readonly Func<IEnumerable<Row>> source;

        public View(Func<IEnumerable<Row>> source, RowCondition condition)
        {
            this.source = source;
            Condition = condition;
        }

        public Type RowType { get; set; }
        public RowCondition Condition { get; set; }
        public NewRowAttribute[] NewRows { get; set; }

        public IEnumerable<Row> Rows => source().Where(r => Condition == null || Condition.Check(r)).ToList();

        public int Count => Rows.Count();

        public IEnumerator<dynamic> GetEnumerator()
        {
            return Rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
