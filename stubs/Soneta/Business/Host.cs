// Stand-in for the enova365 host program: reads an extension's registrations ([assembly: Worker/Service/FolderView]),
// makes workers with their [Context] properties, hands out services, and starts actions by caption.
// A plain stand-in written from the callers in src/; not Soneta's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Soneta.Business
{
    public static class Host
    {
        private static readonly List<WorkerAttribute> workers = new List<WorkerAttribute>();
        private static readonly List<ServiceAttribute> services = new List<ServiceAttribute>();
        private static readonly List<FolderViewAttribute> views = new List<FolderViewAttribute>();
        private static readonly HashSet<Assembly> loaded = new HashSet<Assembly>();

        /// <summary>Loads an extension: its workers, services and lists.</summary>
        public static void Load(Assembly assembly)
        {
            lock (loaded)
            {
                if (!loaded.Add(assembly))
                    return;
                workers.AddRange(assembly.GetCustomAttributes<WorkerAttribute>());
                services.AddRange(assembly.GetCustomAttributes<ServiceAttribute>());
                views.AddRange(assembly.GetCustomAttributes<FolderViewAttribute>());
            }
        }

        public static IEnumerable<Type> Views => views.Select(v => v.ViewInfo);

        /// <summary>Instances of the services registered for an interface.</summary>
        public static IEnumerable<T> Services<T>()
        {
            return services.Where(s => s.Service == typeof(T)).Select(s => (T)Activator.CreateInstance(s.Implementation, true)).ToList();
        }

        internal static object GetService(Session session, Type type)
        {
            if (type == typeof(Soneta.Handel.RelacjeDokumentow.Api.IRelacjeService))
                return new Soneta.Handel.RelacjeDokumentow.RelacjeService(session);
            var s = services.FirstOrDefault(x => x.Service == type);
            return s == null ? null : Activator.CreateInstance(s.Implementation, true);
        }

        /// <summary>The worker registered for the row's type whose class is name + "Worker".</summary>
        public static object CreateWorker(string name, Row row)
        {
            var w = workers.FirstOrDefault(x => x.Worker.Name == name + "Worker" && x.RowType.IsInstanceOfType(row));
            if (w == null)
                throw new ArgumentException("Brak workera " + name + " dla " + row.GetType().Name);
            var cx = new Context(row.Session);
            cx.Set(row);
            return CreateWith(w.Worker, cx);
        }

        /// <summary>Makes an object and fills its [Context] properties from the context.</summary>
        public static object CreateWith(Type type, Context cx)
        {
            object o = type.GetConstructor(new[] { typeof(Context) }) != null
                ? Activator.CreateInstance(type, cx)
                : Activator.CreateInstance(type, true);
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (p.GetCustomAttribute<ContextAttribute>() == null || !p.CanWrite)
                    continue;
                object v;
                if (p.PropertyType == typeof(Context))
                    v = cx;
                else if (p.PropertyType == typeof(Session))
                    v = cx.Session;
                else if (cx.Contains(p.PropertyType))
                    v = cx[p.PropertyType];
                else if (typeof(ContextBase).IsAssignableFrom(p.PropertyType))
                {
                    v = Activator.CreateInstance(p.PropertyType, cx);
                    cx.Set(v);
                }
                else
                    continue;
                p.SetValue(o, v);
            }
            return o;
        }

        /// <summary>Captions of the actions offered on the rows (IsVisible asked where there is one).</summary>
        public static string[] ActionsFor(Context cx, params Row[] rows)
        {
            return FindActions(rows).Where(a => Visible(a.method, rows)).Select(a => a.attr.Caption).ToArray();
        }

        /// <summary>Starts the action with the caption on the row(s), as enova365 does, and hands back its result.</summary>
        public static object RunAction(string caption, Context cx, params Row[] rows)
        {
            var found = FindActions(rows).Where(a => a.attr.Caption == caption || a.attr.Caption.EndsWith("/" + caption)).ToList();
            if (found.Count == 0)
                throw new InvalidOperationException("Brak akcji " + caption);
            var action = found.FirstOrDefault(a => Visible(a.method, rows));
            if (action.method == null)
                throw new InvalidOperationException("Akcja " + caption + " niedostępna");
            var c = cx.Clone(cx.Session);
            if (rows.Length > 0)
            {
                c.Set(rows[0]);
                Array arr = Array.CreateInstance(action.rowType, rows.Length);
                for (int i = 0; i < rows.Length; i++)
                    arr.SetValue(rows[i], i);
                c.Set(arr);
            }
            object worker = CreateWith(action.method.DeclaringType, c);
            var args = action.method.GetParameters().Select(p => p.ParameterType == typeof(Context) ? (object)c : c[p.ParameterType]).ToArray();
            try
            {
                return action.method.Invoke(worker, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static bool Visible(MethodInfo m, Row[] rows)
        {
            var v = m.DeclaringType.GetMethod("IsVisible" + m.Name, BindingFlags.Public | BindingFlags.Static);
            if (v == null || rows.Length == 0)
                return true;
            var ps = v.GetParameters();
            if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(rows[0]))
                return (bool)v.Invoke(null, new object[] { rows[0] });
            return true;
        }

        private static List<(MethodInfo method, ActionAttribute attr, Type rowType)> FindActions(Row[] rows)
        {
            var result = new List<(MethodInfo, ActionAttribute, Type)>();
            Type rowType = rows.Length > 0 ? rows[0].GetType() : null;
            foreach (var w in workers)
            {
                if (rowType != null && !w.RowType.IsAssignableFrom(rowType))
                    continue;
                if (rowType == null && w.RowType != typeof(object) && w.RowType != typeof(Context))
                    continue;
                foreach (var m in w.Worker.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    var a = m.GetCustomAttribute<ActionAttribute>();
                    if (a != null)
                        result.Add((m, a, w.RowType));
                }
            }
            return result;
        }
    }
}
