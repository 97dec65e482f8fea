/*
 * An active object that also exposes a GUI widget to show.
 */
using Ruminate.GUI.Framework;

namespace fess.Screens
{
	interface IUIActive : IActive
	{
		Widget Widget { get; }
	}
}
