/*
 * Something drawn into a view rectangle with a time, returning bool.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace fess.Graphics
{
	interface IDrawable
	{
		bool Draw(SpriteBatch batch, Rectangle view, System.TimeSpan time);
	}
}
