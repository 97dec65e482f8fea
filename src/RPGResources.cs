/*
 * Shared static skeleton face texture and two skeleton walking sheets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace fess.RPG
{
	static class RPGResources
	{
		public static Texture2D SkeletonFace;
		public static Graphics.SpriteSheet SkeletonWalk, BloodySkeletonWalk;
	}
}
