using System;
using System.Collections.Generic;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    /// <summary>
    /// Tracks every monster and player in the world as a Creature: its vitals from identify and
    /// health messages, what it targets, and whether it is dying.
    /// </summary>
    [FriendlyName("Creatures List")]
    public class Creatures : PluginComponent
    {
        private Dictionary<int, Creature> _creatures = new Dictionary<int, Creature>();

        public Creatures()
        {
            // Registered in the constructor so these run before the handlers components add in
            // Startup, such as TargetAssistant's for the dying animation.
            Core.AddEventHandler(HandleIdent, 201);
            Core.AddEventHandler(HandleHealth, 0x1C0);
            Core.AddMessageHandler(HandleMovement, 0xF74C);
            Core.AddAnimationHandler(HandleTargetedAnimation,
                88, 89, 90, 91, 92, 93, 94, 95, 96,
                98, 99, 100, 101, 102, 103, 104, 105, 106);
            Core.AddAnimationHandler(HandleDying, 17);
        }

        internal override void Startup()
        {
            _creatures.Clear();
            foreach (WorldObject wo in WorldFilter.GetAll())
                Track(wo);
            WorldFilter.CreateObject += WorldFilter_CreateObject;
            WorldFilter.ReleaseObject += WorldFilter_ReleaseObject;
        }

        internal override void Shutdown()
        {
            WorldFilter.CreateObject -= WorldFilter_CreateObject;
            WorldFilter.ReleaseObject -= WorldFilter_ReleaseObject;
        }

        /// <summary>
        /// The tracked creature, or null.
        /// </summary>
        public Creature this[int guid]
        {
            get { return _creatures.ContainsKey(guid) ? _creatures[guid] : null; }
        }

        /// <summary>
        /// The living monster in radar range that takes the least distance and turning to face,
        /// or -1 when there is none.
        /// </summary>
        public int BestTarget()
        {
            Player player = Core["Player"] as Player;
            int best = -1;
            double bestDistance = double.MaxValue;
            foreach (Creature creature in _creatures.Values)
            {
                if (!creature.CanAttack || creature.Dying || !player.WithinRadarRange(creature))
                    continue;
                double distance = player.DistanceToFace(creature);
                if (distance < bestDistance)
                {
                    best = creature.Guid;
                    bestDistance = distance;
                }
            }
            return best;
        }

        /// <summary>
        /// Selects the target of the selected creature; false when there is none.
        /// </summary>
        public bool SelectTargetsTarget()
        {
            Creature selected = this[Core.Hooks.CurrentSelection];
            if (selected == null || selected.Target == null)
                return false;
            Core.SelectItem(selected.Target.Guid);
            return true;
        }

        private void Track(WorldObject wo)
        {
            if ((wo.ObjectClass == ObjectClass.Monster || wo.ObjectClass == ObjectClass.Player) && !_creatures.ContainsKey(wo.Id))
                _creatures.Add(wo.Id, new Creature(wo.Id));
        }

        private void WorldFilter_CreateObject(object sender, CreateObjectEventArgs e)
        {
            Track(e.New);
        }

        private void WorldFilter_ReleaseObject(object sender, ReleaseObjectEventArgs e)
        {
            Creature creature = this[e.Released.Id];
            if (creature == null)
                return;
            creature.Target = null;
            _creatures.Remove(e.Released.Id);
        }

        private void HandleIdent(Message message)
        {
            Creature creature = this[message.Value<int>("object")];
            if (creature == null)
                return;
            creature.MaxHealth = message.Value<int>("healthMax");
            creature.Health = message.Value<int>("health");
            creature.MaxStamina = message.Value<int>("staminaMax");
            creature.Stamina = message.Value<int>("stamina");
            creature.MaxMana = message.Value<int>("manaMax");
            creature.Mana = message.Value<int>("mana");
        }

        private void HandleHealth(Message message)
        {
            Creature creature = this[message.Value<int>("object")];
            if (creature == null)
                return;
            // The health is a fraction from 0 to 1. Without a known maximum it is kept as a
            // percentage of 100.
            if (creature.MaxHealth == -1)
                creature.MaxHealth = 100;
            creature.Health = (int)Math.Round(message.Value<double>("health") * creature.MaxHealth);
        }

        private void HandleMovement(Message message)
        {
            switch (message.Value<byte>("animation_type"))
            {
                case 6:
                case 8:
                    SetTarget(message.Value<int>("object"), BitConverter.ToInt32(message.RawData, 20));
                    break;
                case 7:
                case 9:
                    SetTarget(message.Value<int>("object"), 0);
                    break;
            }
        }

        private void HandleTargetedAnimation(Message message)
        {
            SetTarget(message.Value<int>("object"), message.Value<int>("targetid"));
        }

        private void SetTarget(int guid, int targetId)
        {
            Creature creature = this[guid];
            if (creature != null)
                creature.Target = this[targetId];
        }

        private void HandleDying(Message message)
        {
            Creature creature = this[message.Value<int>("object")];
            if (creature != null)
                creature.Dying = true;
        }
    }
}
