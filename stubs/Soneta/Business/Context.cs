// Stand-in for enova365's Context, ContextBase, ViewInfo, action attributes and UI results (Soneta.Business).
// Written from the callers in src/; not Soneta's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Soneta.Business
{
    /// <summary>What the host knows where an action or a view runs: the session and objects by type.</summary>
    public class Context : ISessionable
    {
        private readonly Dictionary<Type, object> items = new Dictionary<Type, object>();

        public static readonly Context Empty = new Context(null);

        public Context(Session session)
        {
            Session = session;
        }

        public Session Session { get; private set; }
        public Login Login => Session?.Login;

        public Context Clone(Session session)
        {
            var c = new Context(session);
            foreach (var kv in items)
                c.items[kv.Key] = kv.Value;
            return c;
        }

        public void Set(object value)
        {
            if (value != null)
                items[value.GetType()] = value;
        }

        public void Set(Type type, object value)
        {
            items[type] = value;
        }

        public void Remove(Type type)
        {
            items.Remove(type);
            foreach (var k in items.Keys.Where(type.IsAssignableFrom).ToList())
                items.Remove(k);
        }

        public bool Contains(Type type)
        {
            return Find(type) != null;
        }

        public object this[Type type]
        {
            get { return Find(type); }
            set { items[type] = value; }
        }

        private object Find(Type type)
        {
            if (items.TryGetValue(type, out object v))
                return v;
            return items.Values.LastOrDefault(x => x != null && type.IsInstanceOfType(x));
        }

        public bool Get<T>(out T value)
        {
            object v = Find(typeof(T));
            value = v is T t ? t : default(T);
            return v != null;
        }

        public void TryAdd<T>(Func<T> create)
        {
            if (!Contains(typeof(T)))
                Set(typeof(T), create());
        }

        /// <summary>Makes an object (a worker) with its [Context] properties filled from the arguments and this context.</summary>
        public object CreateObject(object owner, Type type, params object[] args)
        {
            var c = Clone(Session);
            foreach (var a in args)
                c.Set(a);
            return Host.CreateWith(type, c);
        }
    }

    /// <summary>Base of the parameter objects that views and actions keep in their context.</summary>
    public class ContextBase : ISessionable
    {
        public ContextBase(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Session Session => Context.Session;

        public event EventHandler Changed;

        protected void OnChanged()
        {
            OnChanged(EventArgs.Empty);
        }

        protected virtual void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }
    }

    public delegate void ContextEventHandler(object sender, ContextEventArgs args);
    public delegate void CreateViewEventHandler(object sender, CreateViewEventArgs args);

    public class ContextEventArgs : EventArgs
    {
        public ContextEventArgs(Context context) { Context = context; }
        public Context Context { get; }
    }

    public class CreateViewEventArgs : EventArgs
    {
        public CreateViewEventArgs(Context context) { Context = context; }
        public Context Context { get; }
        public View View { get; set; }
    }

    public class ActionEventArgs : EventArgs
    {
        public enum Actions { OpenData, Find }

        public ActionEventArgs(Context context, Actions action, object focusedData)
        {
            Context = context;
            Action = action;
            FocusedData = focusedData;
        }

        public Context Context { get; }
        public Actions Action { get; }
        public object FocusedData { get; set; }
    }

    /// <summary>A list's definition; the host raises its events when it shows the list.</summary>
    public class ViewInfo
    {
        public string ResourceName { get; set; }

        public event ContextEventHandler InitContext;
        public event CreateViewEventHandler CreateView;
        public event EventHandler<ActionEventArgs> Action;

        public void OnInitContext(Context context)
        {
            InitContext?.Invoke(this, new ContextEventArgs(context));
        }

        public View OnCreateView(Context context)
        {
            var args = new CreateViewEventArgs(context);
            CreateView?.Invoke(this, args);
            return args.View;
        }

        public object OnAction(Context context, ActionEventArgs.Actions action, object focusedData)
        {
            var args = new ActionEventArgs(context, action, focusedData);
            Action?.Invoke(this, args);
            return args.FocusedData;
        }
    }

    /// <summary>A "new row" entry of a list.</summary>
    public class NewRowAttribute : Attribute
    {
        public NewRowAttribute(string name, Type rowType)
        {
            Name = name;
            RowType = rowType;
        }

        public string Name { get; }
        public Type RowType { get; }
        public bool Default { get; set; }

        public virtual void InitContext(Context context)
        {
        }
    }

    public interface INewBarCode
    {
        object Enter(Context cx, string code, double quantity);
    }

    public interface ICommittable
    {
        object OnCommitting(Context context);
    }

    [Flags]
    public enum ActionMode { None = 0, SingleSession = 1, SingleRow = 2, Progress = 4 }
    public enum ActionTarget { Menu, Toolbar, ToolbarWithText, MenuOrToolbar, LocalMenu }
    public enum ActionIcon { None, BUSINESS_PARTNERS }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(string caption)
        {
            Caption = caption;
        }

        public ActionAttribute(string caption, ActionTarget target)
        {
            Caption = caption;
            Target = target;
        }

        public string Caption { get; }
        public ActionMode Mode { get; set; }
        public ActionTarget Target { get; set; }
        public ActionIcon Icon { get; set; }
    }

    /// <summary>Marks the properties the host fills from the context.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ContextAttribute : Attribute
    {
    }

    /// <summary>Registers a worker class for a row type (read by the host).</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class WorkerAttribute : Attribute
    {
        public WorkerAttribute(Type worker, Type rowType)
        {
            Worker = worker;
            RowType = rowType;
        }

        public Type Worker { get; }
        public Type RowType { get; }
    }

    /// <summary>Registers a service class for the interface the host calls it through.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ServiceAttribute : Attribute
    {
        public ServiceAttribute(Type service, Type implementation)
        {
            Service = service;
            Implementation = implementation;
        }

        public Type Service { get; }
        public Type Implementation { get; }
    }

    /// <summary>Registers a list (ViewInfo) under a name.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class FolderViewAttribute : Attribute
    {
        public FolderViewAttribute(string name, Type viewInfo)
        {
            Name = name;
            ViewInfo = viewInfo;
        }

        public string Name { get; }
        public Type ViewInfo { get; }
    }

    /// <summary>Colours and font of a shown value.</summary>
    public class DataAppearance
    {
        public enum FontStyleNames { Regular, Bold }

        public string ForeColor { get; set; }
        public string BackColor { get; set; }
        public FontStyleNames FontStyle { get; set; }

        public void SetForeColorFromName(string name) { ForeColor = name; }
        public void SetBackColorFromName(string name) { BackColor = name; }
        public void SetFontStyleFromName(FontStyleNames style) { FontStyle = style; }
    }
}

namespace Soneta.Business.UI
{
    public enum AspxSource { File }

    /// <summary>A report the host prints: the template and the context it gets.</summary>
    public class ReportResult
    {
        public AspxSource TemplateFileSource { get; set; }
        public string TemplateFileName { get; set; }
        public Context Context { get; set; }
    }

    /// <summary>A form the host opens after an action.</summary>
    public class FormActionResult
    {
        public string PageName { get; set; }
        public object Context { get; set; }
    }
}
