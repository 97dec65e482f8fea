/*
 * Runs a scripted conversation as an activity. Lines appear one by one on a timer while the
 * talking character follows the player, and a callback fires on a normal end or on an escape. A
 * line with answers waits until a click reaches SkipMessage through the game. Walking too far away
 * or calling Cancel ends the dialog early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using fess.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace fess.RPG
{
    class Dialog : IActive
    {
        ActionCharacter character;
        TimeSpan nextLine;
        FollowAI ai;
        Action after;
        Action onEscape;
        bool cancel;

        Queue<Line> dialog = new Queue<Line>();

        /// <summary>
        /// answers is never null from these constructors, because an empty params list and the
        /// picture overload both give an empty array.
        /// </summary>
        public struct Line
        {
            public ActionCharacter speaker;
            public string message;
            public Answer[] answers;
            public Texture2D picture;

            public Line(ActionCharacter speaker, string message, params Answer[] answers)
            {
                this.speaker = speaker;
                this.message = message;
                this.answers = answers;
                this.picture = null;
            }

            public Line(ActionCharacter speaker, string message, Texture2D picture)
            {
                this.speaker = speaker;
                this.message = message;
                this.answers = new Answer[0];
                this.picture = picture;
            }
        }

        public Dialog(ActionCharacter character, Action after, Action onEscape, params Line[] lines)
        {
            this.character = character;
            this.after = after;
            this.onEscape = onEscape;
            // The character follows the player for as long as the dialog lasts; setting ai.stop
            // ends this when the dialog finishes.
            ai = new FollowAI(character, character.Map.game.fess);
            ai.CloseDist = 70;
            ai.FarDist = 90;
            character.AddAI(ai);
            foreach (var line in lines)
                dialog.Enqueue(line);
            // Starting at the current game time makes the first line appear on the first Update.
            nextLine = character.Map.game.time;
        }

        public bool Update(TimeSpan time)
        {
            // The dialog breaks off once the two are more than 110 units apart, which is FarDist
            // plus 20.
            bool shouldCancel = (character.Character.Position -
                                 character.Map.game.fess.Character.Position).Length() > ai.FarDist + 20;

            if (cancel || shouldCancel || (dialog.Count == 0 && nextLine <= time))
            {
                ai.stop = true;
                // Answer lines push nextLine a day ahead, so a dialog that ends while still
                // waiting for a reply fails this one-minute test and counts as an escape, just
                // like one that ends with lines left.
                if (dialog.Count == 0 && nextLine - time < TimeSpan.FromMinutes(1))
                {
                    if (after != null)
                        after();
                }
                else
                {
                    if (onEscape != null)
                        onEscape();
                }
                return false;
            }
            if (nextLine <= time)
            {
                var line = dialog.Dequeue();
                // Seconds on screen are 5 plus 3 per newline, so a message of three lines gets 11,
                // and the next line is due 0.2 s before that.
                var duration = line.message.Count(c => c == '\n')*3 + 5;
                nextLine = time + TimeSpan.FromSeconds(duration - 0.2);
                if (line.picture == null)
                {
                    if (line.answers.Length == 0)
                        line.speaker.Say(line.message, 0, duration);
                    else
                    {
                        // Waits for a reply; the button's SkipMessage call brings nextLine back to
                        // now.
                        nextLine = time + TimeSpan.FromDays(1);
                        line.speaker.SayWithAnswers(line.message, 0, line.answers);
                    }
                }
                else
                    line.speaker.GirlSay(line.message, line.picture, 0);
                var fess = character.Map.game.fess;
                // The speaker turns toward the other party: the player faces the dialog character,
                // and anyone else faces the player.
                line.speaker.Character.Direction = (line.speaker == fess ? character : fess).Character.Position -
                    line.speaker.Character.Position;
            }
            return true;

        }

        public void Skip()
        {
            // Bringing nextLine to now lets the next Update show the following line or finish the
            // dialog.
            nextLine = character.Map.game.time;
            character.Map.InvokeDropMessages();
        }

        public void Cancel()
        {
            cancel = true;
            character.Map.InvokeDropMessages();
        }
    }
}
