/*
 * Title screen: it draws its text centred in white. On the first frame in which any key is just
 * pressed, it starts a new game and returns false from Update. Subclasses pass their own text
 * through the protected constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace fess.Screens
{
    class Splash : IScreen
    {
        protected FessGame game;
        SpriteBatch batch;
        SpriteFont font;
        string text;

        public Splash(FessGame game) : this(game, "Фесс\n\nНажмите любую клавишу")
        {
        }

        protected Splash(FessGame game, string text)
        {
            this.game = game;
            this.text = text;
            batch = new SpriteBatch(game.GraphicsDevice);
            font = game.Content.Load<SpriteFont>("Basic");
        }

        public virtual bool Update(GameTime gameTime)
        {
            if (!Misc.IsAnyKeyJustPressed())
                return true;
            game.NewGame();
            return false;
        }

        public void Draw(GameTime gameTime)
        {
            // The offset is half the space left over, truncated to whole pixels, e.g. 800-wide
            // viewport, 300-wide text gives x 250.
            var place = (game.GraphicsDevice.Viewport.Bounds.Size.ToVector2() - font.MeasureString(text)) / 2;
            batch.Begin();
            batch.DrawString(font, text, place.ToPoint().ToVector2(), Color.White);
            batch.End();
        }
    }
}
