/*
 * Tracks the player's spell casting through CharacterFilter events. The first SpellCast of a run
 * records the spell ID and target, and a counter goes up for each cast and down for each
 * ActionComplete. When the counter returns to zero, casting resets to -1. While a cast is
 * recorded, a colour-7 chat line starting with "You cast " plus that spell's name raises
 * SpellCastText with the spell, target and ID. Startup and Shutdown hook and unhook the three
 * events.
 */
using System;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Filters;
using ACPlus.GUI;

namespace ACPlus
{
    [FriendlyName("Spellcaster")]
    public class SpellCaster : PluginComponent
    {
        internal event EventHandler<SpellCastTextEventArgs> SpellCastText;

        /// <summary>
        /// -1 means no cast is in progress; Busy tests for it.
        /// </summary>
        int casting = -1;
        int target = -1;

        FileService fs = CoreManager.Current.Filter<FileService>();
        CharacterFilter cf = CoreManager.Current.CharacterFilter;

        internal override void Startup()
        {
            cf.SpellCast += OnSpellCast;
            cf.ActionComplete += OnActionComplete;
            CoreManager.Current.ChatBoxMessage += OnChatBoxMessage;
        }

        internal override void Shutdown()
        {
            cf.SpellCast -= OnSpellCast;
            cf.ActionComplete -= OnActionComplete;
            CoreManager.Current.ChatBoxMessage -= OnChatBoxMessage;
        }

        /// <summary>
        /// Casts not yet matched by ActionComplete. Two casts then one completion leave 1, with the
        /// first spell still recorded; the second completion brings it to 0 and clears it.
        /// </summary>
        int spellCount = 0;
        void OnActionComplete(object sender, EventArgs e)
        {
            spellCount--;
            // Clamps at zero if an ActionComplete arrives with no cast counted.
            if (spellCount <= 0)
            {
                spellCount = 0;
                casting = -1;
            }
        }

        public bool Busy
        {
            get
            {
                return casting != -1;
            }
        }

        void OnSpellCast(object sender, SpellCastEventArgs e)
        {
            // Casts made while the count is above zero do not replace the recorded spell or
            // target, so the chat match stays on the first one.
            if (spellCount == 0)
            {
                casting = e.SpellId;
                target = e.TargetId;
            }
            spellCount++;
        }

        void OnChatBoxMessage(object sender, ChatTextInterceptEventArgs e)
        {
            // Testing casting first means GetById is never called with -1, since &&
            // short-circuits.
            if (casting != -1
                && e.Text.StartsWith("You cast " + fs.SpellTable.GetById(casting).Name)
                && e.Color == 7)
            {
                if (SpellCastText != null)
                    SpellCastText(this, new SpellCastTextEventArgs(Spells.Get(casting), target, casting));
            }
        }
    }

    /// <summary>
    /// Carries the cast details; values are set only by the constructor, and Spell is nullable
    /// while SpellId always holds the raw ID.
    /// </summary>
    public class SpellCastTextEventArgs : EventArgs
    {
        internal SpellName? _spell;
        internal int _target;
        internal int _spellId;

        internal SpellCastTextEventArgs(SpellName? spell, int target, int spellId)
        {
            _spell = spell;
            _target = target;
            _spellId = spellId;
        }

        public SpellName? Spell
        {
            get { return _spell; }
        }
        public int Target
        {
            get { return _target; }
        }
        public int SpellId
        {
            get { return _spellId; }
        }
    }
}
