/*
 * Runs the cemetery map's undead quest as a chain of events driven by Update and death callbacks.
 * Update wakes the undead object named first when the player comes within 100 pixels; its death
 * wakes every object named second, and when that wave is all dead either the quest is marked Done
 * or, if more than one uncalmed skeleton lies dead, every remaining unused grave is woken in a
 * final wave whose clearing also marks Done. Each woken grave object is tagged with a used
 * property, and gamePhase, secondWaveSize and undeadLeft carry progress between callbacks.
 * Separately, an active obelisk stops skeletons from approaching it until the player dispels it,
 * and with turnUndead the player can wake graves by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FuncWorks.XNA.XTiled;
using fess.Screens;
using fess.RPG;
using fess.Graphics;
using Microsoft.Xna.Framework.Input;

namespace fess.Maps
{
    class Cemetery: GenericMap
    {
        /// <summary>
        /// 0 before the first undead dies, 1 after, 4 once the final wave is cleared; only the 0
        /// value is checked in this class.
        /// </summary>
        int gamePhase = 0;
        bool foundFirst = false;
        bool sawObelisk = false;
        bool firstTime = true;
        Vector2 obelisk;
        /// <summary>
        /// Cleared only by the dispel interaction in Update.
        /// </summary>
        public bool obeliskActive = true;

        public Cemetery(FessGame game) : base(game, game.Content.Load<Map>("cemetery"))
        {
            // Centre of the map object named obelisk, the reference point for all obelisk
            // distances.
            obelisk = map.ObjectLayers[0].MapObjects.FirstOrDefault(ob => ob.Name == "obelisk").Bounds.Center.ToVector2();
            drawObjects = true;
        }

        List<MapObject> GetUndeads()
        {
            // Graves not yet woken: WakeUndead adds the used property, which excludes them here.
            return map.ObjectLayers[0].MapObjects.Where(mo => mo.Type == "undead" && !mo.Properties.ContainsKey("used")).ToList();
        }

        public override void Activate()
        {
            // Every activation places the player at tile (4, 6) in 32-pixel units, i.e. (128,
            // 192), before the base activation runs.
            game.fess.Character.Position = new Vector2(4, 6) * 32;
            base.Activate();
            if (firstTime)
            {
                firstTime = false;
                game.fess.Say("Обычная работа для Некроманта.\nЯ готовился к подобному весь год.", 5);
                // A minute after the first visit, the obelisk hint is spoken only if the first
                // undead hasn't been found yet.
                activities.Add(new Timed(game.time + TimeSpan.FromMinutes(1), delegate {
                    if (!foundFirst)
                        game.fess.Say("Перед часовней стоит большое надгробие.\nЧем-то оно мне не нравится.\nПодойду-ка посмотрю поближе.");
                }));
            }
        }

        public override bool Update(GameTime gameTime)
        {
            if (!base.Update(gameTime))
                return false;
            // Remarks once on the obelisk when the player first gets within 200 pixels of it after
            // finding the first undead, while the quest is Began or Undeads.
            if (foundFirst && !sawObelisk)
            {
                if (game.CemeteryQuest == FessGame.CemeteryQuestStatus.Began || game.CemeteryQuest == FessGame.CemeteryQuestStatus.Undeads)
                {
                    Vector2 toObelisk = game.fess.Character.Position - obelisk;
                    if (toObelisk.Length() < 200)
                    {
                        sawObelisk = true;
                        game.fess.Say("Похоже, этот обелиск отталкивает Нежить.\nОтлично придумали местные маги.");
                    }
                }
            }
            foreach (MapObject undead in map.ObjectLayers["undead"].MapObjects)
            {
                if (undead.Type == "undead" && !undead.Properties.ContainsKey("used"))
                {
                    Vector2 toFess = undead.Bounds.Center.ToVector2() - game.fess.Character.Position;
                    bool close = toFess.Length() < 100f;
                    // Only the first grave reacts to proximity, and only in phase 0; once woken it
                    // carries used and the outer check skips it.
                    if (undead.Name == "first" && gamePhase == 0)
                    {
                        if (close)
                        {
                            foundFirst = true;
                            InvokeDropMessages();
                            game.fess.Say("Ага, вот и наш клиент.");
                            ActionCharacter character = WakeUndead(undead);
                            if (gamePhase == 0)
                                character.Death += FirstUndeadKilled;
                        }
                    }
                }
            }
            // The dispel offer needs the quest Done or Reported, turnUndead, no interaction prompt
            // already set, and the player within 70 pixels of the obelisk.
            if (interaction == null && obeliskActive && (game.CemeteryQuest == FessGame.CemeteryQuestStatus.Done || game.CemeteryQuest == FessGame.CemeteryQuestStatus.Reported) && game.turnUndead)
            {
                Vector2 toObelisk = game.fess.Character.Position - obelisk;
                if (toObelisk.Length() < 70)
                {
                    interaction = "Рассеять чары обелиска";
                    if (Misc.IsKeyJustPressed(Keys.E))
                    {
                        game.fess.Say("А ведь я, пожалуй, могу нейтрализовать\nволшбу этого обелиска. Попробуем...");
                        obeliskActive = false;
                        // The second line is queued with a 10-second wait so it follows the first.
                        game.fess.Say("Сработало. Теперь Нежить может\nздесь проходить. Мне это пригодится.", 10);
                    }
                }
            }
            // Manual waking targets the first unused grave within 60 pixels; break keeps the
            // prompt to a single grave per update.
            if (interaction == null && game.turnUndead)
            {
                foreach(MapObject undeadObj in GetUndeads())
                {
                    if ((undeadObj.Bounds.Center.ToVector2() - game.fess.Character.Position).Length() < 60f)
                    {
                        interaction = "Побеспокоить умершего";
                        if (Misc.IsKeyJustPressed(Keys.E))
                        {
                            WakeUndead(undeadObj);
                        }
                        break;
                    }
                }
            }

            return true;
        }

        protected override bool ExitEngaged(MapObject exit)
        {
            List<Answer> answers = new List<Answer>();
            // Exit destinations; the cave option appears only once the cave quest is no longer
            // Unknown.
            answers.Add(new Answer("Домой", delegate { game.home.Activate(); }));
            answers.Add(new Answer("Таверна", delegate { game.tavern.Activate(); }));
            if (game.CaveQuest != FessGame.CaveQuestStatus.Unknown)
                answers.Add(new Answer("Пещера", delegate { game.caveOut.Activate(); }));
            game.AddActivity(new Dialog(game.fess, delegate { }, delegate { },
                new Dialog.Line(game.fess, "Пора возвращаться.",
                    answers.ToArray()
                    )));
            return true;
        }

        public override Vector2 MoveObject(Vector2 from, Vector2 to, float radius, ActionCharacter self = null)
        {
            // A skeleton's step is refused while the obelisk is active if the target is within 100
            // pixels of it and closer than the start, so skeletons can still move away or keep
            // their distance.
            if (obeliskActive && self != null && self is Skeleton && (to - obelisk).Length() < 100 && (to - obelisk).Length() < (from - obelisk).Length())
                return from; // skeletons hate the obelisk
            return base.MoveObject(from, to, radius, self);
        }

        int secondWaveSize = 0;

        public int DestroyedUndeads
        {
            get
            {
                // Counts dead skeletons on this map except calmed ones, which Talk lays to rest by
                // setting Health to 0.
                return characters.Where(c => c.Dead && c is Skeleton && !(c as Skeleton).calmed).Count();
            }
        }

        void FirstUndeadKilled()
        {
            game.fess.Say("Хмм, моя магия побеспокоила ещё двоих.\nПокончу с ними и ухожу отсюда,\nпока они все не встали.");
            game.CemeteryQuest = FessGame.CemeteryQuestStatus.Undeads;
            gamePhase = 1;
            // Reset before waking, then incremented once per second-wave grave so
            // SecondUndeadKilled can tell when the wave is finished.
            secondWaveSize = 0;
            foreach (MapObject undead in map.ObjectLayers["undead"].MapObjects)
            {
                if (undead.Type == "undead" && undead.Name == "second")
                {
                    ActionCharacter character = WakeUndead(undead);
                    secondWaveSize++;
                    character.Death += SecondUndeadKilled;
                }
            }
        }

        void SecondUndeadKilled()
        {
            secondWaveSize--;
            if (secondWaveSize == 0)
            {
                // E.g. the first undead plus two destroyed second-wave skeletons gives 3 and
                // triggers WakeAll; calmed skeletons don't count, so laying them to rest can keep
                // the total at 1 or below and end the quest here.
                if (DestroyedUndeads > 1)
                    WakeAll();
                else
                {
                    game.fess.Say("Думаю, я неплохо справился.\nВернусь и отчитаюсь Даэнуру.");
                    game.CemeteryQuest = FessGame.CemeteryQuestStatus.Done;
                }
            }
        }

        void WakeAll()
        {
            int count = 0;
            foreach (MapObject undead in map.ObjectLayers["undead"].MapObjects)
            {
                if (undead.Type == "undead" && !undead.Properties.ContainsKey("used"))
                {
                    count++;
                    ActionCharacter character = WakeUndead(undead);
                    character.Death += UselessUndeadKilled;
                }
            }
            game.fess.Say("Великая Тьма, во что я влип!");
            game.fess.Say("Так, спокойно.\nПридётся поработать по площадям.\nCебя самого бы не сжечь.", 10);
            // Set after waking so the callbacks count down from the number of graves woken here.
            undeadLeft = count;
        }

        int undeadLeft = 0;
        void UselessUndeadKilled()
        {
            undeadLeft--;
            if (undeadLeft == 0)
            {
                gamePhase = 4;
                drawObjects = true;
                game.fess.Say("Уфф. Смотритель кладбища будет вне себя.\nВернусь и расскажу всё Даэнуру.");
                game.CemeteryQuest = FessGame.CemeteryQuestStatus.Done;
            }
        }

        ActionCharacter WakeUndead(MapObject obj)
        {
            // Marks the grave used first so GetUndeads, Update and WakeAll skip it from now on.
            obj.Properties["used"] = new Property();
            // With undeadBonus the skeleton is one level above the player, hostile is cleared, and
            // the same flag is passed inverted to AddCharacter and MeleeAI.
            Skeleton s = new Skeleton(game.fess.Level + (game.undeadBonus ? 1 : 0));
            s.hostile = !game.undeadBonus;
            AddCharacter(s, obj.Bounds.Center.ToVector2(), !game.undeadBonus, true);
            s.AddAI(new MeleeAI(s, !game.undeadBonus));
            return s;
        }
    }
}
