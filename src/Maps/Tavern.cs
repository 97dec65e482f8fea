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
        
        List<ActionCharacter> tavernGuards = new List<ActionCharacter>();

        ActionCharacter owner;
        
        public Tavern(FessGame game)
            : base(game, game.Content.Load<FuncWorks.XNA.XTiled.Map>("tavern")) {
                drawObjects = true;
                var placePoints =
                    from mo in map.ObjectLayers["stuff"].MapObjects
                    where mo.Type=="place"
                    orderby int.Parse(mo.Name)
                    select mo.Bounds.Center.ToVector2();
                var directionPoints =
                    from mo in map.ObjectLayers["stuff"].MapObjects
                    where mo.Type == "direction"
                    orderby mo.Name
                    select mo.Bounds.Center.ToVector2();
                var attackPoints =
                    from mo in map.ObjectLayers["stuff"].MapObjects
                    where mo.Type == "attack"
                    select mo.Bounds.Center.ToVector2();
        var placeU = placePoints.ToList();
        var directionU = directionPoints.ToList();
        this.attackPoints = attackPoints.ToList();
        var guarders = new string[] { "Фингон", "Неллас", "Маэглин", "Халдир" };
        var directions = new[] { 5, 2, 3, 4, 6, 1, 1, 2, 4, 4, 4, 4 };
        
            for (int i = 0; i < 4; i++) {
                var sheet = new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/generic/guy" + (i + 1))));
                var look = game.Content.Load<Texture2D>("chars/generic/guy" + (i+1)+"-face");
                var name = guarders[i];
                ActionCharacter result;
                if (i == 0) {
                    result = new TavernOwner(sheet, look, name);
                    owner = result;
                }
                else
                    result = new TavernGuy(sheet, look, name);
                tavernGuards.Add(result);
                AddCharacter(result, placeU[i]);
                
                result.Character.Direction = (directionU[directions[i]-1]-result.Character.Position);
                result.AddAI(new GotoAI(result, result.Character.Position, directionU[directions[i] - 1]));
                result.Damage += RedAlert;
            }
            var archangel = new RPG.Atlika(game);
            AddCharacter(archangel, placeU[4]);
            archangel.Character.Direction = (directionU[5] - archangel.Character.Position);
            var atliLook = game.Content.Load<Texture2D>("chars/generic/guy1-face");
            archangel.AddAI(new GotoAI(archangel, archangel.Character.Position, directionU[5]));
            tavernGuards.Add(archangel);
            archangel.Damage += RedAlert;


            for (int i = 5; i < 10; i++) {
                var sheet = new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/generic/guy" + (i + 1))));
                var result = new ActionCharacter(sheet, atliLook, guarders[0], 2, 2, 10, 1.0-0.1, 13);
                AddCharacter(result, placeU[i]);
                result.Character.Direction = (directionU[directions[i] - 1] - result.Character.Position);
                result.Damage += RedAlert;
            }
            var grilla = new ActionCharacter(new WalkingCharacter(new CharacterMovementSheet(game.Content.Load<Texture2D>("chars/generic/girl1"))),
                    atliLook, guarders[0], 2, 2, 10, 1.0 - 0.1, 13);
            AddCharacter(grilla, placeU[10]);
            grilla.Character.Direction = (directionU[directions[10] - 1] - grilla.Character.Position);
            
            grilla.Damage += RedAlert;
        }

        void RedAlert() {
            if (enemiesToShow.Contains(owner)) return;
            owner.Say("Неясыть буянит, пора его УПОКОИТЬ!", 0, 0);
            foreach (var guard in tavernGuards) {
                ChangeFaction(guard, true);
                if (guard.Mana==0) guard.AddAI(new MeleeAI(guard, true));
                else guard.AddAI(new MageAI(guard, true, attackPoints));
            } 
        }

        List<Vector2> attackPoints;

        public override void Activate() {
            game.fess.Character.Position = new Vector2(3,9)*32;
            base.Activate();
        }

        protected override bool ExitEngaged(MapObject exit) {
            var answers = new List<Answer>();
            answers.Add(new Answer("Домой", ()=>{game.home.Activate();}));
            if (game.CemeteryQuest!=FessGame.CemeteryQuestStatus.Unknown) answers.Add(new Answer("Кладбище", () => { game.cemetery.Activate(); }));
            if (game.CaveQuest!=FessGame.CaveQuestStatus.Unknown) answers.Add(new Answer("Пещера", () => { game.caveOut.Activate(); }));

            game.AddActivity(new fess.RPG.Dialog(game.fess, 
                () => {},
                () => {},
                new fess.RPG.Dialog.Line(game.fess, "Куда теперь?",
                    answers.ToArray())
            ));
            return true;
        }

    }
}
