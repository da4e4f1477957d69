/*
 * Accumulates codes: every assignment to Kod appends to the list, and reading Kod returns an empty
 * string.
 */
using System.Collections.Generic;
using System.Linq;

namespace DachyExt
{
    public class ListaKodow
    {
        private List<string> lista = new List<string>();
        public string Kod
        {
            get { return ""; }
            set { lista.Add(value); }
        }
        public List<string> Lista { get { return lista; } }
        public string[] Kody { get { return Lista.ToArray(); } }
        /// <summary>
        /// Replaces the list instead of clearing it, so a Lista reference taken earlier keeps the
        /// old codes.
        /// </summary>
        public void Wyczysc() { lista = new List<string>(); }
    }
}
