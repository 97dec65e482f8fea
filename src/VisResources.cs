/*
 * Layer depth constants for map drawing, running from the ground at 1 down to 0.49 for things
 * above the ground.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace fess.Maps
{
	static class VisResources
	{
        public const float GroundDepth = 1;
        public const float GroundMarksDepth = .99f;
        public const float OnTheGroundDepth = .98f;
        public const float CharDepth = .5f;
        public const float AboveGroundDepth = 0.49f;
	}
}
