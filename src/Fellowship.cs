/*
 * Keeps a map of fellow ids to names, and the leader's name, for the current fellowship. Character
 * fellowship events add recruits and drop members who quit or were dismissed, and clear everything
 * on disband or when the player leaves. A registered server message handler adds every listed
 * fellow and sets the leader's name. XPMod reads the factor for the current member count, and
 * IsFellow checks a name against the player and the stored names. Startup subscribes the event and
 * registers the message and the "leader" chat command; Shutdown detaches the event.
 */
using System;
using System.Collections.Generic;

using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
	[FriendlyName("Fellowship")]
    public class Fellowship : PluginComponent
    {
        /// <summary>
        /// Keys are object ids. Each Add is preceded by a ContainsKey check, so Add never sees an
        /// existing key.
        /// </summary>
        private Dictionary<int, string> fellows = new Dictionary<int, string>();
        /// <summary>
        /// XP bonus mods for fellow sizes 0-9
        /// </summary>
        private static double[] fellowFactor = new double[] {1, 1, 0.75, 0.60, 0.55, 0.50, 0.45, 0.40, 0.35, 0.31};
        private CharacterFilter cf = CoreManager.Current.CharacterFilter;

        private string _leader;

        internal override void Startup()
        {
            cf.ChangeFellowship += new EventHandler<ChangeFellowshipEventArgs>(OnChangeFellowship);
            Core.AddMessageHandler(new MessageHandler(HandleFellowshipMessage), 0x2BE);
            Core.AddCommandHandler("leader", "Displays the current fellow leader.", delegate(string ignored)
            {
                // _leader is null until a fellowship message names the leader, and again once the
                // fellowship is left. Then this prints the prefix with no name.
                Core.Hooks.AddChatText("<AC+> Fellowship leader: " + _leader, 0);
            });
        }

        internal override void Shutdown()
        {
            cf.ChangeFellowship -= new EventHandler<ChangeFellowshipEventArgs>(OnChangeFellowship);
        }

        public int Count
        {
            get
            {
                return fellows.Count;
            }
        }
        
        public double XPMod
        {
            get
            {
                // The count indexes the table directly, so it must stay between 0 and 9. With
                // three stored members the factor is 0.60.
                return fellowFactor[fellows.Count];
            }
        }
        
        public string LeaderName
        {
            get
            {
                return _leader;
            }
        }

        private void OnChangeFellowship(object sender, ChangeFellowshipEventArgs e)
        {
            // Create leaves the stored state as it is.
            if (e.Type == FellowshipEventType.Create)
            {
                return;
            }
            switch (e.Type)
            {
                case FellowshipEventType.Recruit:
                    {
                        if (!fellows.ContainsKey(e.Id))
                        {
                            // The recruit's name is read from the world filter when the event
                            // arrives.
                            fellows.Add(e.Id, CoreManager.Current.WorldFilter[e.Id].Name);
                        }
                        return;
                    }
                case FellowshipEventType.Disband:
                    {
                        fellows.Clear();
                        _leader = null;
                        return;
                    }
                case FellowshipEventType.Quit:
                case FellowshipEventType.Dismiss:
                    {
                        // If the player is the one who quit or was dismissed, the whole list and
                        // the leader are dropped.
                        if (cf.Id == e.Id)
                        {
                            fellows.Clear();
                            _leader = null;
                            return;
                        }
                        if (fellows.ContainsKey(e.Id))
                        {
                            fellows.Remove(e.Id);
                        }
                        return;
                    }
            }
        }

        private void HandleFellowshipMessage(Message message)
        {
            // The message only adds. Members already stored keep their names, and nobody is
            // removed here; removal is left to the events. If no listed fellow has the leader's
            // id, _leader keeps its old value.
            int leader = message.Value<int>("leader");
            for (int i = 0; i < message.Value<MessageStruct>("fellows").Count; i++)
            {
                // Each entry of the fellows list wraps its member data as its first sub-structure.
                MessageStruct fellow = message.Value<MessageStruct>("fellows").Value<MessageStruct>(i).Value<MessageStruct>(0);
                if (!fellows.ContainsKey(fellow.Value<int>("fellow")))
                {
                    fellows.Add(fellow.Value<int>("fellow"), fellow.Value<string>("name"));
                }
                if (fellow.Value<int>("fellow") == leader)
                {
                    _leader = fellow.Value<string>("name");
                }
            }
        }

        public bool IsFellow(string name)
        {
            // The player counts as a fellow even when the map is empty. Both checks are exact,
            // case-sensitive string matches.
            if (name.Equals(cf.Name))
                return true;
            return fellows.ContainsValue(name);
        }
    }
}
