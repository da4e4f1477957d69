/*
 * Stores the extension's settings as attributes of a "Baza" leaf under a "DachyExt" node in the
 * session's configuration tree, and creates both nodes on the first write. Each instance property
 * reads through GetValue, which falls back to a default when the node, leaf or attribute is
 * missing or null. Each property writes through SetValue, which uses its own logged-out
 * transaction and commits it at once. GetUzywajHute combines two of these flags with an item code,
 * and IsVisible limits the settings to operators whose names begin with SERWIS or ADMIN.
 */
using System;

using Soneta.Business;
using Soneta.Config;
using Soneta.Towary;
using Soneta.Types;

namespace DachyExt
{
    public class CfgDachyConfigExtender
    {
        [Context]
        public Session Session { get; set; }
        [Context]
        public Context Context { get; set; }

        /// <summary>
        /// Percent settings return Percent.Zero until they are first saved; the boolean settings
        /// below return false.
        /// </summary>
        public Percent WspRobocizna {
            get { return GetValue<Percent>("WspRobocizna", Percent.Zero); }
            set { SetValue<Percent>("WspRobocizna", value, AttributeType._percent); }
        }

        public Percent WspKosztyWydzialowe {
            get { return GetValue<Percent>("WspKosztyWydzialowe", Percent.Zero); }
            set { SetValue<Percent>("WspKosztyWydzialowe", value, AttributeType._percent); }
        }

        /// <summary>
        /// Czy używane towaru typu Material, w przyszłości zależnie aby zastąpić towarami
        /// </summary>
        public bool UzywajMaterial {
            get { return GetValue<bool>("UzywajMaterial", false); }
            set { SetValue<bool>("UzywajMaterial", value, AttributeType._boolean); }
        }

        public bool UzywajHute {
            get { return GetValue<bool>("UzywajHute", false); }
            set { SetValue<bool>("UzywajHute", value, AttributeType._boolean); }
        }

        /// <summary>
        /// Returns false when UzywajHute is off, and true for any item when UzywajHuteTylkoKregi is
        /// off. Otherwise only items whose code starts with "KR." or "TA." qualify, and a null item
        /// gives false. Example: with both flags on, code "KR.100" gives true and "BL.100" gives
        /// false.
        /// </summary>
        public bool GetUzywajHute(Towar tow)
        {
            if (UzywajHute)
            {
                if (UzywajHuteTylkoKregi)
                {
                    if (tow != null)
                        return (tow.Kod.StartsWith("KR.") || tow.Kod.StartsWith("TA."));
                    else
                        return false;
                }
                else
                    return true;
            }
            else
                return false;
        }

        public bool UzywajHuteTylkoKregi {
            get { return GetValue<bool>("UzywajHuteTylkoKregi", false); }
            set { SetValue<bool>("UzywajHuteTylkoKregi", value, AttributeType._boolean); }
        }

        public bool UzywajGatuek {
            get { return GetValue<bool>("UzywajGatuek", false); }
            set { SetValue<bool>("UzywajGatuek", value, AttributeType._boolean); }
        }

        public bool UzywajCynk {
            get { return GetValue<bool>("UzywajCynk", false); }
            set { SetValue<bool>("UzywajCynk", value, AttributeType._boolean); }
        }

        public bool UzywajZlecenProdukcyjnych {
            get { return GetValue<bool>("UzywajZlecenProdukcyjnych", false); }
            set { SetValue<bool>("UzywajZlecenProdukcyjnych", value, AttributeType._boolean); }
        }

        public bool UzywajRezerwacji {
            get { return GetValue<bool>("UzywajRezerwacji", false); }
            set { SetValue<bool>("UzywajRezerwacji", value, AttributeType._boolean); }
        }

        /// <summary>
        /// Unlike the other settings, this one is not written to configuration: it exists only in
        /// memory and is shared by every instance in the process.
        /// </summary>
        public static bool UniBlach { get; set; }
        
        private void SetValue<T>(string name, T value, AttributeType type)
        {
            SetValue<T>(this.Session, name, value, type);
        }

        private T GetValue<T>(string name, T def)
        {
            return GetValue<T>(this.Session, name, def);
        }

        public static void SetValue<T>(Session session, string name, T value, AttributeType type)
        {
            //logout, bo dostep do konfigu moze nie byc zonlowniony
            using (ITransaction t = session.Logout(true))
            {
                CfgManager cfgManager = new CfgManager(session);

                // When the lookup returns null the node is added, so the first write builds the
                // DachyExt/Baza path that GetValue later walks.
                CfgNode node = cfgManager.Root.FindSubNode("DachyExt", false) ?? cfgManager.Root.AddNode("DachyExt", CfgNodeType.Node);

                CfgNode subNode = node.FindSubNode("Baza", false) ?? node.AddNode("Baza", CfgNodeType.Leaf);
                CfgAttribute attr = subNode.FindAttribute(name, false);
                // A missing attribute is created with the given type; an existing one only
                // receives the new value.
                if (attr == null)
                    subNode.AddAttribute(name, type, value);
                else
                    attr.Value = value;

                t.CommitUI();
            }
        }

        /// <summary>
        /// Walks DachyExt, then Baza, then the named attribute, and returns def at the first
        /// missing step or when the stored value is null; reading never creates nodes.
        /// </summary>
        public static T GetValue<T>(Session session, string name, T def)
        {
            CfgManager cfgManager = new CfgManager(session);

            CfgNode node = cfgManager.Root.FindSubNode("DachyExt", false);
            if (node == null)
                return def;
            CfgNode subNode = node.FindSubNode("Baza", false);
            if (subNode == null)
                return def;
            CfgAttribute attr = subNode.FindAttribute(name, false);
            if (attr == null)
                return def;
            // A non-null value is cast directly to T, so a value stored as a different type throws
            // InvalidCastException instead of falling back to def.
            if (attr.Value == null)
                return def;
            else
                return (T)attr.Value;
        }

        /// <summary>
        /// Compares the upper-cased operator name, so "admin2" and "Serwis" both match; any other
        /// name hides the settings.
        /// </summary>
        public bool IsVisible
        {
            get { return this.Context.Login.Operator.Name.ToUpper().StartsWith("SERWIS") || this.Context.Login.Operator.Name.ToUpper().StartsWith("ADMIN"); }
        }
    }
}
