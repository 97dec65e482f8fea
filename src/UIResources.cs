/*
 * Shared static line textures in two colors for UI drawing.
 */
using Microsoft.Xna.Framework.Graphics;

namespace fess.Screens
{
	static class UIResources
	{
		public static Texture2D BlueLine, RedLine;
	}
}
