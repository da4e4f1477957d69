/*
 * Holds a public version constant and one private static date range.
 */
using System;

using Soneta.Types;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Towary;
using Soneta.Handel;

namespace DachyExt.Utils {
	public static class Tools {
		/// <summary>
		/// Const, so assemblies that reference it copy the value when compiled.
		/// </summary>
		public const string Version = "1.0";
		private static Soneta.Types.FromTo _ft = new Soneta.Types.FromTo();
	}
}
