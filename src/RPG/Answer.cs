/*
 * Pairs a reply's button text with the action run when the player picks it.
 */
using System;

namespace fess.RPG
{
    struct Answer
    {
        public string text;
        public Action action;
        public Answer(string text, Action action)
        {
            this.text = text;
            this.action = action;
        }
    }
}
