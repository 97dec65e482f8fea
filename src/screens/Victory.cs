/*
 * Final screen: Update returns false on a key press, without starting a new game.
 */
using Microsoft.Xna.Framework;

namespace fess.Screens
{
    class Victory : Splash
    {
        public Victory(FessGame game) : base(game, "Свою практику Неясыть прошёл.\n\nНажмите любую клавишу")
        {
        }

        public override bool Update(GameTime gameTime)
        {
            return !Misc.IsAnyKeyJustPressed();
        }
    }
}
