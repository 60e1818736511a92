// Stand-in for the host's API (Soneta.Business): one in-memory database per Login, sessions on it,
// tables of rows with keys, views and field conditions, contexts, transactions, logs and file storage.
// No UI and no SQL: rows live in lists, a transaction undoes the rows it added or deleted unless committed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Soneta.Business
{
    /// <summary>The rows of one database, table by table, plus the flags of what has been seeded.</summary>
    internal class Database
    {
        internal readonly Dictionary<string, List<Row>> Tables = new Dictionary<string, List<Row>>();
        internal readonly HashSet<string> Seeded = new HashSet<string>();
        internal readonly List<Soneta.Types.Date> Swieta = new List<Soneta.Types.Date>();
        internal List<Row> Storage(string name)
        {
            if (!Tables.TryGetValue(name, out var list)) Tables[name] = list = new List<Row>();
            return list;
        }
    }

    public class Login
    {
        internal readonly Database Database = new Database();

        /// <summary>Logs in to a new, empty in-memory database (its standard definitions come with the modules).</summary>
        public Login() { }

        public IStorageProvider StorageProvider { get; } = new MemoryStorageProvider();

        public AddonLicences Licences { get; } = new AddonLicences();

        public Session CreateSession(bool readOnly, bool config, string name) => new Session(this);
    }

    public class Session
    {
        private readonly Dictionary<Type, object> modules = new Dictionary<Type, object>();
        private readonly Stack<Transaction> transactions = new Stack<Transaction>();

        internal Session(Login login) { Login = login; }

        public Login Login { get; }
        /// <summary>How many times Save was called.</summary>
        public int Saved { get; private set; }

        internal T GetModule<T>(Func<Session, T> create)
        {
            if (!modules.TryGetValue(typeof(T), out var m)) modules[typeof(T)] = m = create(this);
            return (T)m;
        }

        internal Transaction Current => transactions.Count > 0 ? transactions.Peek() : null;

        /// <summary>Notifies the UI of an edit; the stand-in has no UI.</summary>
        public void InvokeChanged() { }

        public ITransaction Logout(bool editMode)
        {
            var t = new Transaction(this);
            transactions.Push(t);
            return t;
        }

        internal void End(Transaction t)
        {
            if (transactions.Count > 0 && transactions.Peek() == t) transactions.Pop();
        }

        public void Save() { Saved++; }
    }

    /// <summary>The database's licences for add-ons. The stand-in's licence covers none: it always answers "not licensed".</summary>
    public class AddonLicences
    {
        public bool IsLicensed(string addonName) => false;
    }

    public interface ITransaction : IDisposable
    {
        void Commit();
        void CommitUI();
    }

    /// <summary>Rows added or deleted inside it are undone on Dispose unless Commit or CommitUI came first.</summary>
    internal class Transaction : ITransaction
    {
        private readonly Session session;
        private bool committed;
        internal readonly List<Row> Added = new List<Row>();
        internal readonly List<Row> Deleted = new List<Row>();

        internal Transaction(Session session) { this.session = session; }

        public void Commit() { committed = true; }
        public void CommitUI() { committed = true; }

        public void Dispose()
        {
            session.End(this);
            if (committed) return;
            foreach (var r in Added) r.Storage.Remove(r);
            foreach (var r in Deleted) r.Storage.Add(r);
        }
    }

    public interface ISessionable
    {
        Session Session { get; }
    }

    public interface ICommittable
    {
        object OnCommitting(Context cx);
        object OnCommitted(Context cx);
    }

    /// <summary>Base of every table row.</summary>
    public abstract class Row
    {
        public Guid Guid { get; set; }
        public Session Session { get; internal set; }
        internal List<Row> Storage;

        /// <summary>Called once the row is in its table; rows that bring child rows add them here.</summary>
        protected internal virtual void OnAdded() { }

        public void Delete()
        {
            if (Storage == null || !Storage.Remove(this)) return;
            Session?.Current?.Deleted.Add(this);
        }

        protected List<T> Rows<T>(Func<T, bool> filter) where T : Row =>
            Session.Login.Database.Storage(typeof(T).Name).OfType<T>().Where(filter).ToList();
    }

    public abstract class Table : IEnumerable<Row>
    {
        protected Table(Session session, string name)
        {
            Session = session;
            Storage = session.Login.Database.Storage(name);
        }

        public Session Session { get; }
        internal readonly List<Row> Storage;

        public void AddRow(Row row)
        {
            if (row.Guid == Guid.Empty) row.Guid = Guid.NewGuid();
            if (row.Session == null) row.Session = Session;
            row.Storage = Storage;
            Storage.Add(row);
            Session.Current?.Added.Add(row);
            row.OnAdded();
        }

        public View CreateView() => new View(() => Storage.ToList());

        public int Count => Storage.Count;
        public IEnumerator<Row> GetEnumerator() => Storage.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Table<T> : Table where T : Row
    {
        /// <summary>Rows of type T are kept under the name of T, whichever module serves them.</summary>
        public Table(Session session) : base(session, typeof(T).Name) { }

        /// <summary>The row with this Guid; a missing one throws.</summary>
        public T this[Guid guid] =>
            Storage.OfType<T>().FirstOrDefault(r => r.Guid == guid)
            ?? throw new KeyNotFoundException($"Brak wiersza {typeof(T).Name} o Guid {guid}.");

        internal IEnumerable<T> Typed => Storage.OfType<T>().ToList();
    }

    /// <summary>A unique key: the first row whose key parts equal the ones given, or null.</summary>
    public class Key<T> where T : Row
    {
        private readonly Table<T> table;
        private readonly Func<T, object[]> parts;

        public Key(Table<T> table, Func<T, object[]> parts) { this.table = table; this.parts = parts; }

        public T this[params object[] key] => table.Typed.FirstOrDefault(r => parts(r).SequenceEqual(key));
    }

    /// <summary>A key on a parent row (the employee, the host): all its rows as a SubTable.</summary>
    public class SubKey<T> where T : Row
    {
        private readonly Table<T> table;
        private readonly Func<T, Row> host;

        public SubKey(Table<T> table, Func<T, Row> host) { this.table = table; this.host = host; }

        public SubTable this[Row parent] => new SubTable(() => table.Typed.Where(r => host(r) == parent).Cast<Row>().ToList(), null);
    }

    public class SubTable : IEnumerable<Row>
    {
        private readonly Func<List<Row>> rows;
        private readonly RowCondition condition;

        internal SubTable(Func<List<Row>> rows, RowCondition condition) { this.rows = rows; this.condition = condition; }

        public SubTable this[RowCondition cond] => new SubTable(rows, condition & cond);

        public View CreateView() => new View(() => this.ToList());

        public int Count => this.Count();
        public IEnumerator<Row> GetEnumerator() => rows().Where(r => condition == null || condition.Check(r)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class View : IEnumerable<Row>
    {
        private readonly Func<List<Row>> rows;

        internal View(Func<List<Row>> rows) { this.rows = rows; }

        /// <summary>Filter on top of the rows the view was made from; null shows them all.</summary>
        public RowCondition Condition { get; set; }

        public int Count => this.Count();
        public IEnumerator<Row> GetEnumerator() => rows().Where(r => Condition == null || Condition.Check(r)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class RowCondition
    {
        public abstract bool Check(Row row);

        public static RowCondition operator &(RowCondition a, RowCondition b) =>
            a == null ? b : b == null ? a : new And(a, b);

        private class And : RowCondition
        {
            private readonly RowCondition a, b;
            public And(RowCondition a, RowCondition b) { this.a = a; this.b = b; }
            public override bool Check(Row row) => a.Check(row) && b.Check(row);
        }
    }

    /// <summary>Conditions on a field path such as "Okres.From", "NazwiskoImię" or "Features.Kierowca".</summary>
    public abstract class FieldCondition : RowCondition
    {
        protected readonly string path;
        protected FieldCondition(string path) { this.path = path; }

        protected object Value(Row row)
        {
            object o = row;
            foreach (var part in path.Split('.'))
            {
                if (o == null) return null;
                o = o is Features f ? f[part] : o.GetType().GetProperty(part).GetValue(o);
            }
            return o;
        }

        protected int Compare(Row row, object value) => Comparer.Default.Compare(Value(row), value);

        public class Equal : FieldCondition
        {
            private readonly object value;
            public Equal(string path, object value) : base(path) { this.value = value; }
            public override bool Check(Row row) => Equals(Value(row), value);
        }

        public class GreaterEqual : FieldCondition
        {
            private readonly object value;
            public GreaterEqual(string path, object value) : base(path) { this.value = value; }
            public override bool Check(Row row) => Compare(row, value) >= 0;
        }

        public class LessEqual : FieldCondition
        {
            private readonly object value;
            public LessEqual(string path, object value) : base(path) { this.value = value; }
            public override bool Check(Row row) => Compare(row, value) <= 0;
        }

        public class FieldBool : FieldCondition
        {
            public FieldBool(string path) : base(path) { }
            public override bool Check(Row row) => Value(row) is bool b && b;
        }
    }

    /// <summary>The user-defined features of a row, by name.</summary>
    public class Features
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string name]
        {
            get => values.TryGetValue(name, out var v) ? v : null;
            set => values[name] = value;
        }

        public bool GetBool(string name) => this[name] is bool b && b;
    }

    public class FeatureDefinition : Row
    {
        public string TableName { get; set; }
        public string Name { get; set; }
    }

    public class BusinessModule
    {
        private BusinessModule(Session session)
        {
            FeatureDefs = new FeatureDefsTable(session);
        }

        public static BusinessModule GetInstance(Session session) => session.GetModule(s => new BusinessModule(s));

        public FeatureDefsTable FeatureDefs { get; }

        public class FeatureDefsTable : Table<FeatureDefinition>
        {
            public FeatureDefsTable(Session session) : base(session)
            {
                ByName = new Key<FeatureDefinition>(this, f => new object[] { f.TableName, f.Name });
            }
            public Key<FeatureDefinition> ByName { get; }
        }
    }

    /// <summary>What the host hands to a worker or a dialog: the session and the objects of the current view, by type.</summary>
    public class Context
    {
        private readonly Dictionary<Type, object> items;

        private Context(Session session, Dictionary<Type, object> items) { Session = session; this.items = items; }

        public static readonly Context Empty = new Context(null, new Dictionary<Type, object>());

        public Session Session { get; }

        public Context Clone(Session session) => new Context(session, new Dictionary<Type, object>(items));

        /// <summary>The object of that type (or of a type that derives from it) put in the context; null when none.</summary>
        public object this[Type type] =>
            items.TryGetValue(type, out var v) ? v : items.Values.FirstOrDefault(o => type.IsInstanceOfType(o));

        public void Set(object value) { items[value.GetType()] = value; }
    }

    public class ContextBase : ISessionable
    {
        public ContextBase(Context context) { Context = context; }
        public Context Context { get; }
        public Session Session => Context.Session;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ContextAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class CaptionAttribute : Attribute
    {
        public CaptionAttribute(string caption) { Caption = caption; }
        public string Caption { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredAttribute : Attribute { }

    [Flags]
    public enum ActionMode { None = 0, Session = 1, SingleSession = 2, Progress = 4 }
    public enum ActionTarget { Menu, LocalMenu, ToolbarWithText }
    public enum ActionIcon { None, TASK, Accept }

    /// <summary>Marks a worker method as an action the host shows; IsVisible + method name decides when.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(string name) { Name = name; }
        public string Name { get; }
        public ActionMode Mode { get; set; }
        public ActionTarget Target { get; set; }
        public ActionIcon Icon { get; set; }
        public int Priority { get; set; }
    }

    /// <summary>Registers a worker class of an add-on on a table (or a host section) of the host.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class WorkerAttribute : Attribute
    {
        public WorkerAttribute(Type workerType, Type dataType) { WorkerType = workerType; DataType = dataType; }
        public Type WorkerType { get; }
        public Type DataType { get; }
    }

    /// <summary>The dialog the host shows for a parameter class T; OK builds nothing itself, it hands T to the callback.</summary>
    public class QueryContextInformation
    {
        private readonly Type paramsType;
        private readonly Func<object, object> accept;

        private QueryContextInformation(Type type, Func<object, object> accept) { paramsType = type; this.accept = accept; }

        public static QueryContextInformation Create<T>(Func<T, object> callback) =>
            new QueryContextInformation(typeof(T), p => callback((T)p));

        /// <summary>Builds the parameters as the host does, with the dialog's context.</summary>
        public object CreateParams(Context cx) => Activator.CreateInstance(paramsType, cx);

        /// <summary>The dialog's OK: runs the callback with the filled parameters.</summary>
        public object Accept(object prms) => accept(prms);
    }

    /// <summary>A named log window: it keeps its lines and writes them to the console.</summary>
    public class Log
    {
        public Log(string name, bool show) { Name = name; }

        public string Name { get; }
        public List<string> Lines { get; } = new List<string>();

        public void WriteLine(string text)
        {
            Lines.Add(text);
            Console.WriteLine("[" + Name + "] " + text);
        }

        public void WriteLine(string format, params object[] args) => WriteLine(string.Format(format, args));
    }

    /// <summary>A file handed in by the host: GetStream gives its bytes from the start on every call.</summary>
    public class NamedStream
    {
        private readonly byte[] data;

        public NamedStream(string fileName, byte[] data) { FileName = fileName; this.data = data; }

        public string FileName { get; }
        public Stream GetStream() => new MemoryStream(data, false);
    }

    public interface IStorageContext
    {
        string Name { get; }
    }

    public interface IStorageProvider
    {
        Stream GetStreamReader(string name);
        Stream GetStreamWriter(string name, IStorageContext context);
        IEnumerable<IStorageContext> GetContexts(bool writable);
    }

    /// <summary>Files of one database, by name; a missing file throws on read.</summary>
    internal class MemoryStorageProvider : IStorageProvider
    {
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly IStorageContext[] contexts = { new StorageContext("Wszyscy operatorzy"), new StorageContext("Bieżący operator") };

        public Stream GetStreamReader(string name) =>
            files.TryGetValue(name, out var b) ? new MemoryStream(b, false) : throw new FileNotFoundException(name);

        public Stream GetStreamWriter(string name, IStorageContext context) => new WriteBack(bytes => files[name] = bytes);

        public IEnumerable<IStorageContext> GetContexts(bool writable) => contexts;

        private class StorageContext : IStorageContext
        {
            public StorageContext(string name) { Name = name; }
            public string Name { get; }
        }

        private class WriteBack : MemoryStream
        {
            private readonly Action<byte[]> store;
            public WriteBack(Action<byte[]> store) { this.store = store; }
            protected override void Dispose(bool disposing)
            {
                if (disposing) store(ToArray());
                base.Dispose(disposing);
            }
        }
    }
}

namespace Soneta.Business.ImpExp
{
    /// <summary>An entry of the host's File > Import menu; the host sets Login and calls CreateReader10.</summary>
    public abstract class ImportFilter
    {
        public Login Login { get; set; }
        public abstract object CreateReader10();
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ImportFilterAttribute : Attribute
    {
        public ImportFilterAttribute(string name, Type filterType) { Name = name; FilterType = filterType; }
        public string Name { get; }
        public Type FilterType { get; }
    }
}

namespace Soneta.Business.UI
{
    public enum MessageBoxInformationType { Information, Warning, Error, Exclamation }

    public class MessageBoxInformation
    {
        public MessageBoxInformation(string caption) { Caption = caption; }
        public string Caption { get; set; }
        public string Text { get; set; }
        public MessageBoxInformationType Type { get; set; }
        public Func<object> OKHandler { get; set; }
        public override string ToString() => Text;
    }

    public class FileDialogInfo
    {
        public string Title { get; set; }
        public string Filter { get; set; }
    }

    public interface INavigatorContext
    {
        /// <summary>The selected rows, as an array of their row type.</summary>
        Array SelectedRows { get; }
    }

    /// <summary>The host's list view: what the user selected in it.</summary>
    public class NavigatorContext : INavigatorContext
    {
        public NavigatorContext(Array selectedRows) { SelectedRows = selectedRows; }
        public Array SelectedRows { get; }
    }

    /// <summary>The host's settings section, where add-ons register their settings pages.</summary>
    public class ConfigSection { }
}

namespace Soneta.Business.App
{
    public class BusApplication
    {
        public static BusApplication Instance { get; } = new BusApplication();
        /// <summary>False: the stand-in is the desktop host, not the web one.</summary>
        public bool Is365 => false;
    }
}
