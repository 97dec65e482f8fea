/*
 * Sets up a map with seven characters who start passive and turn hostile as a group. The
 * constructor reads marker points from the map's object layers, places each character on a
 * numbered "place" marker and turns it toward a "direction" marker. It also hooks every
 * character's damage and death events to the cave quest status. While the quest is Began, Update
 * waits until the player is within 100 units of gelmir and then starts a dialog whose end calls
 * Attack, which gives every member a combat AI. Exits offer a travel menu except while the fight
 * is on.
 */
using fess.Graphics;
using fess.RPG;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using Ruminate.GUI.Framework;
using Ruminate.GUI.Content;
using FuncWorks.XNA.XTiled;
namespace fess.Maps
{
    class CaveOut : GenericMap
    {
        private List<ActionCharacter> caveGroup = new List<ActionCharacter>();
        private ActionCharacter gelmir;
        private List<Vector2> attackPoints;

        public CaveOut (FessGame game) : base(game, game.Content.Load<Map>("caveOut"))
        {
            drawObjects = true;

            // Place markers are sorted by the numeric value of their names, so int.Parse throws on
            // a non-numeric name; the loop below reads placePoints[i] for each of the seven
            // characters, so at least seven markers are needed.
            List<Vector2> placePoints = map.ObjectLayers["exits"].MapObjects
                    .Where(mo => mo.Type == "place").OrderBy(mo => int.Parse(mo.Name)).Select(mo => Misc.ToVector2(mo.Bounds.Center)).ToList();
            // Direction markers are sorted by name as strings, not as numbers, so a marker named
            // "10" sorts before "2".
            List<Vector2> orientationPoints = map.ObjectLayers["exits"].MapObjects
                    .Where(mo => mo.Type == "direction").OrderBy(mo => mo.Name).Select(mo => Misc.ToVector2(mo.Bounds.Center)).ToList();
            // These points are kept for MageAI once the fight starts.
            this.attackPoints = map.ObjectLayers["stuff"].MapObjects
                .Where(mo => mo.Type == "attack").Select(mo => Misc.ToVector2(mo.Bounds.Center)).ToList();
            // One-based indices into orientationPoints, one per character in the order they are
            // added; for example the second and third characters both face the second direction
            // marker, and the highest entry, 5, means at least five direction markers are needed.
            int[] orientationIndices = new[] { 1, 2, 2, 3, 3, 4, 5 };

            caveGroup.Add(gelmir = new ActionCharacter(new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/enemies/guy2"))),
                            game.Content.Load<Texture2D>("chars/enemies/guy2-face"), "Гельмир", 3, 0, 4, 0.09, 13));
            caveGroup.Add(new ActionCharacter(new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/enemies/guy1"))),
                            game.Content.Load<Texture2D>("chars/enemies/guy1-face"), "Орофер", 3, 3, 3, 0.1, 13));
            caveGroup.Add(new ActionCharacter(new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/enemies/girl1"))),
                            game.Content.Load<Texture2D>("chars/enemies/girl1-face"), "Даэрула", 2, 3, 3, 0.11, 13));
            caveGroup.Add(new ActionCharacter(new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/enemies/guy3"))),
                            game.Content.Load<Texture2D>("chars/enemies/guy3-face"), "Индодак", 3, 3, 3, 0.1, 13));
            caveGroup.Add(new ActionCharacter(new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/enemies/guy4"))),
                            game.Content.Load<Texture2D>("chars/enemies/guy4-face"), "Миргор", 4, 0, 4, 0.09, 13));
            caveGroup.Add(new ActionCharacter(new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/enemies/guy5"))),
                            game.Content.Load<Texture2D>("chars/enemies/guy5-face"), "Ценгон", 2, 4, 3, 0.12, 13));
            caveGroup.Add(new ActionCharacter(new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/enemies/girl2"))),
                            game.Content.Load<Texture2D>("chars/enemies/girl2-face"), "Даэрула", 2, 3, 3, 0.09, 13));

            // Index i ties caveGroup, placePoints and orientationIndices together, so the order of
            // the Add calls above decides where each character stands and which way it faces.
            for (int i = 0; i < caveGroup.Count; ++i) {
                AddCharacter(caveGroup[i], placePoints[i], true, false);
                // Direction is the vector from the character to its marker, so it faces toward
                // that marker.
                caveGroup[i].Character.Direction =
                    orientationPoints[orientationIndices[i] - 1] - caveGroup[i].Character.Position;
                // Hitting any member while the quest is only Began cancels the open dialog.
                caveGroup[i].Damage += delegate() {
                        if (game.CaveQuest == FessGame.CaveQuestStatus.Began) {
                            game.CancelDialog();
                        }
                };
                caveGroup[i].Death += delegate() {
                        // Each death checks the whole group, so the line and the Done status come
                        // only when the last member dies.
                        if (caveGroup.All(c => c.Dead)) {
                            game.fess.Say("Тут целое логово подпольных магов.\nНадо немедленно сообщить Тёмному.");
                            game.CaveQuest = FessGame.CaveQuestStatus.Done;
                        }
                };
            }
            // gelmir follows the player until Update drops this AI.
            gelmir.AddAI(new FollowAI(gelmir, game.fess));
        }

        public override void Activate()
        {
            // The player is placed at (4, 32) * 32 = (128, 1024) before base activation runs.
            game.fess.Character.Position = new Vector2(4, 32) * 32;
            base.Activate();
        }

        public override bool Update(GameTime gameTime)
        {
            // If the base update returns false, the quest check is skipped and false is passed on.
            if (!base.Update(gameTime))
                return false;
            // Once Attack sets the status to Fighting, this condition fails and the dialog is not
            // started again.
            if (game.CaveQuest == FessGame.CaveQuestStatus.Began && (game.fess.Character.Position -gelmir.Character.Position).Length() < 100 
                    && !game.IsInDialog) {
                // The follow AI is dropped so gelmir stands still during the talk.
                gelmir.DropAIs();
                // Both callbacks given to the dialog end in Attack; the second one first drops
                // pending messages and has gelmir shout.
                game.AddActivity(new Dialog(gelmir, Attack, delegate {
                        InvokeDropMessages();
                        gelmir.Say("Я тебя предупреждал!");
                        Attack();
                }, new Dialog.Line(gelmir, "Поворачивай обратно, путник. Тебе здесь\nделать нечего."),
                                  new Dialog.Line(game.fess, "Меня послала Академия, чтобы выяснить,\nчто здесь происходит. Я не уйду, пока\nво всём не разберусь."),
                                  new Dialog.Line(gelmir, "Ого, парни, вы слышали? Академия про нас\nузнала. Придётся переезжать. А ты, приятель,\nостанешься здесь. Навсегда.")));
            }
            return true;
        }

        private void Attack ()
        {
            // Fighting blocks the travel menu in ExitEngaged and stops Update from starting the
            // dialog again.
            game.CaveQuest = FessGame.CaveQuestStatus.Fighting;
            // Reverse reorders the list in place, so AIs are added from the last-added character
            // through gelmir, and the stored order stays reversed afterward.
            caveGroup.Reverse();
            foreach (var c in caveGroup) {
                ChangeFaction(c, true);
                // Characters with zero mana fight in melee; all others use MageAI with the "stuff"
                // layer attack points.
                if (c.Mana == 0) {
                    c.AddAI(new MeleeAI(c, true));
                } else {
                    c.AddAI(new MageAI(c, true, attackPoints));
                }
            }
        }

        protected override bool ExitEngaged(MapObject exit)
        {
            // The "cave" exit never leads anywhere; the player only comments on it.
            if (exit.Name == "cave") {
                game.fess.Say("Что-то мне совершенно не хочется лезть\nв пещеру. Плохое предчувствие. Пусть\nстаршие маги наводят здесь порядок.");
            } else if (game.CaveQuest != FessGame.CaveQuestStatus.Fighting) {
                var answers = new List<Answer>();
                answers.Add(new Answer("Домой", () => { game.home.Activate(); }));
                answers.Add(new Answer("Таверна", () => {game.tavern.Activate();}));
                // The cemetery becomes a destination once its quest status is anything other than
                // Unknown.
                if (game.CemeteryQuest != FessGame.CemeteryQuestStatus.Unknown) {
                    answers.Add(new Answer("Кладбище", () => { game.cemetery.Activate(); }));
                }
                // Both callbacks are empty, so the chosen answer's action is the only effect.
                game.AddActivity(new Dialog(game.fess, () => {}, () => {},
                        new Dialog.Line(game.fess, "Пора возвращаться.", answers.ToArray())));
            }
            // True is returned on every path, including the refused cave and the blocked menu
            // during the fight.
            return true;
        }
    }
}
