using System;
using System.Collections.Generic;
using System.Linq;

using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    /// <summary>
    /// Tracks one corpse seen in the world: whose it is, who killed it, whether it was opened and
    /// how long it stays listed.
    /// </summary>
    public class Corpse
    {
        private static Decal.Adapter.Wrappers.CharacterFilter cf = Decal.Adapter.CoreManager.Current.CharacterFilter;
        private static WorldFilter wf = Decal.Adapter.CoreManager.Current.WorldFilter;
        private Fellowship _fellowship;
        private WorldObject objCorpse;
        private DateTime created, openedTime;
        private string killer, corpseOf;
        private bool ident, rare, opened, playerCorpse, manuallyRemoved, highlighted;
        private int guid;
        private List<Data> data;
        private List<int> needsId;
        private bool done;
        private int itemCount, itemsAdded;

        internal event EventHandler Expired, CorpseOpened, CorpseHighlightedChanged, ManuallyRemovedChanged;

        internal Corpse(WorldObject obj, Fellowship fellowship)
        {
            // Only corpse objects are accepted; any other object class throws, so callers must
            // filter before constructing.
            if (obj.ObjectClass != ObjectClass.Corpse)
                throw new ArgumentException("You can only create corpse objects from WorldObjects of ObjectClass 'Corpse'");

            _fellowship = fellowship;
            // Drops the fixed ten-character prefix noted at the end of this line; a name shorter
            // than ten characters throws ArgumentOutOfRangeException.
            corpseOf = obj.Name.Remove(0, 10);   // Corpse (of) <corpseof>            
            objCorpse = obj;
            created = DateTime.Now;
            // MaxValue stands for "not opened yet" until Opened is set to true.
            openedTime = DateTime.MaxValue;
            // Placeholder shown until ReceivedIdent parses the real killer from the description.
            killer = "<Unknown>";
            playerCorpse = false;
            data = new List<Data>();
            needsId = new List<int>();
            guid = obj.Id;
            itemCount = -1;

            // add race info
            data.Add(new CreatureData(obj.Name.Remove(0, 10), "Species", obj.Values(LongValueKey.Landblock) >> 16, 1));

            // A fellow counts as a player corpse without a world scan; otherwise any known player
            // object with the exact same name makes it one.
            if (fellowship.IsFellow(corpseOf))
            {
                playerCorpse = true;
            }
            else
            {
                foreach (WorldObject o in wf.GetByObjectClass(ObjectClass.Player))
                    if (o.Name.Equals(corpseOf))
                    {
                        playerCorpse = true;
                        break;
                    }             
            }   
        }

        #region internal
        /// <summary>
        /// This function is called upon receiving the ident message
        /// Now we can get more info.
        /// </summary>
        internal void ReceivedIdent()
        {
            // Later ident messages are ignored, so killer and rarity come from the first
            // description only.
            if (ident)
                return; // only do this once

            ident = true;

            // get the killer and determine rareness
            string s = objCorpse.Values(StringValueKey.FullDescription);
            // Keeps the text before the first period and drops its first ten characters; a
            // description with no period, or a shorter first part, throws.
            killer = s.Remove(s.IndexOf(".")).Remove(0, 10);
            // Rarity rests only on the word "generated" appearing anywhere in the description.
            rare = s.Contains("generated");
        }

        #endregion

        /// <summary>
        /// The name of the corpse - usually the same as the player who died
        /// </summary>
        public string Name
        {
            get
            {
                return corpseOf;
            }
        }

        /// <summary>
        /// The name of the mob who killed this corpse
        /// </summary>
        public string KilledBy
        {
            get
            {
                return killer;
            }
        }

        /// <summary>
        /// Player corpse or not
        /// </summary>
        public bool PlayerCorpse
        {
            get
            {
                return playerCorpse;
            }
        }

        /// <summary>
        /// The age of the corpse - time until it is automatically removed from the list
        /// </summary>
        public TimeSpan Age
        {
            get
            {
                // Monster corpses are due five minutes after creation, so the value goes negative
                // once that has passed; player corpses report MaxValue and never run out.
                return (playerCorpse ? TimeSpan.MaxValue : created.AddMinutes(5) - DateTime.Now);
            }
        }

        /// <summary>
        /// The Decal WorldObject for this corpse
        /// </summary>
        public WorldObject Object
        {
            get
            {
                return objCorpse;
            }
            internal set
            {
                objCorpse = value;
            }
        }

        /// <summary>
        /// The guid of the corpse.
        /// </summary>
        public int Guid
        {
            get
            {
                return guid;
            }
        }

        public bool Opened
        {
            get
            {
                return opened;
            }
            internal set
            {
                // Only true has an effect: each true assignment restamps openedTime and raises
                // CorpseOpened again, and false is ignored.
                if(value)
                {
                    opened = true;
                    openedTime = DateTime.Now;

                    if (CorpseOpened != null)
                        CorpseOpened(this, EventArgs.Empty);
                }
                    
            }
        }

        /// <summary>
        /// Is this corpse rare?
        /// </summary>
        public bool Rare
        {
            get
            {
                return rare;
            }
        }

        /// <summary>
        /// Should this corpse be highlighted?
        /// </summary>
        public bool Highlighted
        {
            get
            {
                return highlighted;
            }
            internal set
            {
                // The event fires only on a real change, so setting the same value twice raises
                // nothing.
                if (highlighted == value) return;

                highlighted = value;

                if (CorpseHighlightedChanged != null)
                    CorpseHighlightedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Has this corpse been manually removed by the user?
        /// </summary>
        public bool ManuallyRemoved
        {
            get
            {
                return manuallyRemoved;
            }
            set
            {
                // Public, unlike the other setters; the event fires only when the value actually
                // changes.
                if (manuallyRemoved == value) return;

                manuallyRemoved = value;

                if (ManuallyRemovedChanged != null)
                    ManuallyRemovedChanged(this, EventArgs.Empty);
            }
        }
    }
}
