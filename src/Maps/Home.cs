/*
 * The starting map: it places daenur at tile (12, 4) once, when built, and puts fess at tile (6,
 * 9) on every activation. Entering an exit opens a dialog that always offers the tavern, and
 * offers the cemetery and cave once their quests are no longer Unknown.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FuncWorks.XNA.XTiled;
using fess.RPG;

namespace fess.Maps
{
    class Home : GenericMap
    {
        public Home(FessGame game) : base(game, game.Content.Load<Map>("home"))
        {
            AddCharacter(game.daenur, new Vector2(12, 4) * 32);
        }

        public override void Activate()
        {
            game.fess.Character.Position = new Vector2(6, 9) * 32;
            base.Activate();
        }

        protected override bool ExitEngaged(MapObject exit)
        {
            var answers = new List<Answer>();
            answers.Add(new Answer("Таверна", () => { game.tavern.Activate(); }));
            if (game.CemeteryQuest != FessGame.CemeteryQuestStatus.Unknown) answers.Add(new Answer("Кладбище", () => { game.cemetery.Activate(); }));
            if (game.CaveQuest != FessGame.CaveQuestStatus.Unknown) answers.Add(new Answer("Пещера", () => { game.caveOut.Activate(); }));
            game.AddActivity(new Dialog(game.fess, () => { }, () => { },
                new Dialog.Line(game.fess, "Куда теперь?", answers.ToArray())));
            // Returning true keeps the dialog from reopening until fess leaves the exit.
            return true;
        }
    }
}
