/*
 * Shared effect resources, held as static fields for use anywhere.
 */
using Microsoft.Xna.Framework.Graphics;

namespace fess.Graphics
{
	static class FXResources
	{
		public static FXRes smallHit1, smallHit2, blood, fire1, fire2;
	}
}
