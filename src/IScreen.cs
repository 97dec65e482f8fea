/*
 * A screen drawn and updated with game time; Update returns bool.
 */
using Microsoft.Xna.Framework;

namespace fess.Screens
{
    interface IScreen   
    {
        void Draw(GameTime gameTime);

        bool Update(GameTime gameTime);
    }
}
