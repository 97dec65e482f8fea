/*
 * Builds the tavern map. It loads the "tavern" tile map and reads the "stuff" object layer for
 * numbered standing spots, facing points and combat spots. It then places the owner, three
 * helpers, Atlika, five guests and a girl. Damage to any of them reaches RedAlert, which turns the
 * owner's group hostile and gives each member a melee or mage AI. Activate puts the player at a
 * fixed spot, and ExitEngaged offers a travel dialog whose destinations depend on quest progress.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Ruminate.GUI.Content;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FuncWorks.XNA.XTiled;

using fess.Graphics;
using fess.RPG;

namespace fess.Maps {
    
    class Tavern : GenericMap {
        
        /// <summary>
        /// These are the characters RedAlert turns hostile: the four from the first loop plus
        /// Atlika. The guests and the girl are not in this list.
        /// </summary>
        List<ActionCharacter> tavernGuards = new List<ActionCharacter>();

        /// <summary>
        /// This is the first character created (i == 0), a TavernOwner. RedAlert uses it for the
        /// shout and for its early-return check.
        /// </summary>
        ActionCharacter owner;
        
        public Tavern(FessGame game)
            : base(game, game.Content.Load<Map>("tavern")) {
                drawObjects = true;
                // Place names must parse as integers, since int.Parse throws otherwise, and they
                // are sorted numerically. Places 0 to 10 are indexed below, so the layer needs at
                // least 11 of them.
                var placePoints =
                    from mo in map.ObjectLayers["stuff"].MapObjects
                    where mo.Type=="place"
                    orderby int.Parse(mo.Name)
                    select mo.Bounds.Center.ToVector2();
                // These are sorted by name as strings, so "10" would come before "2".
                // directionIndices refers to this order, one-based, up to 6.
                var directionPoints =
                    from mo in map.ObjectLayers["stuff"].MapObjects
                    where mo.Type == "direction"
                    orderby mo.Name
                    select mo.Bounds.Center.ToVector2();
                var attackPoints =
                    from mo in map.ObjectLayers["stuff"].MapObjects
                    where mo.Type == "attack"
                    select mo.Bounds.Center.ToVector2();
        var places = placePoints.ToList();
        var directions = directionPoints.ToList();
        this.attackPoints = attackPoints.ToList();
        var guardNames = new string[] { "Фингон", "Неллас", "Маэглин", "Халдир" };
        // These are one-based indices into directions, one per place, and entry i picks the point
        // the character at places[i] faces. Example: i = 1 gives 2, so directions[1].
        var directionIndices = new[] { 5, 2, 3, 4, 6, 1, 1, 2, 4, 4, 4, 4 };
        
            for (int i = 0; i < 4; i++) {
                // The loop uses textures guy1 to guy4; the guests below use guy6 to guy10.
                var character = new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/generic/guy" + (i + 1))));
                var look = game.Content.Load<Texture2D>("chars/generic/guy" + (i+1)+"-face");
                var name = guardNames[i];
                ActionCharacter guard;
                if (i == 0) {
                    guard = new TavernOwner(character, look, name);
                    owner = guard;
                }
                else
                    guard = new TavernGuy(character, look, name);
                tavernGuards.Add(guard);
                AddCharacter(guard, places[i]);
                
                // Direction is set to the vector from the character to its facing point. The
                // GotoAI gets the standing spot and that point as its targets.
                guard.Character.Direction = (directions[directionIndices[i]-1]-guard.Character.Position);
                guard.AddAI(new GotoAI(guard, guard.Character.Position, directions[directionIndices[i] - 1]));
                guard.Damage += RedAlert;
            }
            // Atlika faces directions[5], which matches directionIndices[4] = 6. Being in
            // tavernGuards makes Atlika join the alert.
            var atlika = new Atlika(game);
            AddCharacter(atlika, places[4]);
            atlika.Character.Direction = (directions[5] - atlika.Character.Position);
            // All guests and the girl share guy1's face and the first guard name.
            var guestLook = game.Content.Load<Texture2D>("chars/generic/guy1-face");
            atlika.AddAI(new GotoAI(atlika, atlika.Character.Position, directions[5]));
            tavernGuards.Add(atlika);
            atlika.Damage += RedAlert;


            // Guests take places 5 to 9 and get no AI. They report damage but are not in
            // tavernGuards, so the alert leaves their faction unchanged.
            for (int i = 5; i < 10; i++) {
                var character = new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/generic/guy" + (i + 1))));
                var guest = new ActionCharacter(character, guestLook, guardNames[0], 2, 2, 10, 0.9, 13);
                AddCharacter(guest, places[i]);
                guest.Character.Direction = (directions[directionIndices[i] - 1] - guest.Character.Position);
                guest.Damage += RedAlert;
            }
            var girl = new ActionCharacter(new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/generic/girl1"))),
                    guestLook, guardNames[0], 2, 2, 10, 0.9, 13);
            AddCharacter(girl, places[10]);
            girl.Character.Direction = (directions[directionIndices[10] - 1] - girl.Character.Position);
            
            girl.Damage += RedAlert;
        }

        /// <summary>
        /// This runs on every damage event here. It returns at once if the owner is already listed
        /// in enemiesToShow; otherwise each hit repeats the shout and adds another AI.
        /// </summary>
        void RedAlert() {
            if (enemiesToShow.Contains(owner)) return;
            owner.Say("Неясыть буянит, пора его УПОКОИТЬ!", 0, 0);
            foreach (var guard in tavernGuards) {
                ChangeFaction(guard, true);
                // Characters with zero mana fight in melee, and the rest cast from the combat
                // spots.
                if (guard.Mana==0) guard.AddAI(new MeleeAI(guard, true));
                else guard.AddAI(new MageAI(guard, true, attackPoints));
            } 
        }

        /// <summary>
        /// These are the "attack" objects in layer order, set in the constructor before any damage
        /// can call RedAlert.
        /// </summary>
        List<Vector2> attackPoints;

        public override void Activate() {
            // The position is in pixels: (3, 9) * 32 = (96, 288).
            game.fess.Character.Position = new Vector2(3,9)*32;
            base.Activate();
        }

        /// <summary>
        /// This queues a travel dialog and returns true. "Home" is always offered; the cemetery and
        /// the cave appear only once their quest status is no longer Unknown.
        /// </summary>
        protected override bool ExitEngaged(MapObject exit) {
            var answers = new List<Answer>();
            answers.Add(new Answer("Домой", ()=>{game.home.Activate();}));
            if (game.CemeteryQuest!=FessGame.CemeteryQuestStatus.Unknown) answers.Add(new Answer("Кладбище", () => { game.cemetery.Activate(); }));
            if (game.CaveQuest!=FessGame.CaveQuestStatus.Unknown) answers.Add(new Answer("Пещера", () => { game.caveOut.Activate(); }));

            game.AddActivity(new Dialog(game.fess, 
                () => {},
                () => {},
                new Dialog.Line(game.fess, "Куда теперь?",
                    answers.ToArray())
            ));
            return true;
        }

    }
}
