// Stand-in of the Odnoklassniki SDK (namespaces Odnoklassniki, Odnoklassniki.Util): no OK widget is
// ever opened here, and the screen keeps its size.
using System;
using System.Collections.Generic;

namespace Odnoklassniki
{
	public static class OKWidgets
	{
		/// <summary>Whether one of the SDK's web widgets (post, invite...) is open: none is.</summary>
		public static bool HasActiveWidget() { return false; }
	}
}

namespace Odnoklassniki.Util
{
	public static class ScreenManager
	{
		private static readonly List<Action> sOnScreenChanged = new List<Action>();

		/// <summary>Handlers for a change of the screen's size or orientation, which does not happen here.</summary>
		public static void AddOnScreenChanged(Action handler) { sOnScreenChanged.Add(handler); }
	}
}
