/*
 * Tracks one creature in the game world by its id: a cached name, health, stamina and mana values
 * where -1 means not yet known, and the creature it is targeting. Setting Target also keeps a list
 * on the target of the ids aiming at it, so each creature knows who is attacking it, and raises
 * TargetChanged. The health setters and BestDamage raise their events only when the value really
 * changes. BestDamage is kept in the plugin's creature database under the creature's name rather
 * than on the instance, so creatures sharing a name share one value.
 */
using System;
using System.Collections.Generic;
using Decal.Adapter.Wrappers;


namespace ACPlus
{
    public class Creature
    {
        public event TargetChangedEventHandler TargetChanged;
        public delegate void TargetChangedEventHandler(object source, EventArgs e);

        private int guid;

        public event EventHandler HealthChanged;
        private int health;
        private int maxHealth;
        private Decal.Adapter.Wrappers.WorldFilter wf = Decal.Adapter.CoreManager.Current.WorldFilter;
        private Decal.Adapter.Wrappers.CharacterFilter cf = Decal.Adapter.CoreManager.Current.CharacterFilter;

        private static double indoorRange = 0.10416666666666667;
        private static double outdoorRange = 0.3125;

        private System.Collections.Generic.List<int> targeting;
        private Creature _target;
        private Creature _lastKnownTarget;

        private System.Collections.Generic.List<Debuff> debuffs;

        private bool dying;
        public event EventHandler BestDamageChanged;

        private Decal.Adapter.Wrappers.WorldObject obj;
        
        /// <summary>
        /// Looks up the world object once and caches it and its name. Every vital starts at -1,
        /// which is the marker GotHealth and GotFullId test for.
        /// </summary>
        internal Creature(int guid)
        {
            this.guid = guid;
            obj = wf[guid];
            Name = obj.Name;

            health = -1;
            maxHealth = -1;
            Stamina = -1;
            MaxStamina = -1;
            Mana = -1;
            MaxMana = -1;
            targeting = new List<int>();
            _target = null;
            debuffs = new List<Debuff>();
        }

        #region Data Members
        internal int Guid { get { return guid; } }

        /// <summary>
        /// True once Health has been set to anything other than -1.
        /// </summary>
        internal bool GotHealth { get { return (health != -1); } }

        /// <summary>
        /// Stamina alone serves as the marker, so a full identify counts as received as soon as
        /// Stamina has been set.
        /// </summary>
        internal bool GotFullId { get { return (Stamina != -1); } }

        /// <summary>
        /// Writing the same value does nothing. MaxHealth raises the same HealthChanged event, so a
        /// listener cannot tell which of the two changed.
        /// </summary>
        internal int Health
        {
            get { return health; }
            set
            {
                if (health == value)
                    return;
                health = value;
                if (HealthChanged != null)
                    HealthChanged(this, EventArgs.Empty);
            }
        }

        internal int MaxHealth
        {
            get { return maxHealth; }
            set
            {
                if (maxHealth == value)
                    return;
                maxHealth = value;
                if (HealthChanged != null)
                    HealthChanged(this, EventArgs.Empty);
            }
        }

        internal int Stamina { get; set; }

        internal int MaxStamina { get; set; }

        internal int Mana { get; set; }

        internal int MaxMana { get; set; }

        internal bool Dying { get; set; }

        internal string Name { get; private set; }

        /// <summary>
        /// The setter keeps the reverse lists in step with Target fields. If A targets B and then
        /// C, A's guid is removed from B.targeting and added to C.targeting. The same-reference
        /// check stops a guid from being added twice. Setting null clears Target but leaves
        /// LastKnownTarget alone.
        /// </summary>
        internal Creature Target
        {
            get { return _target; }
            set
            {
                if (value == _target)
                    return;
                if (_target != null)
                    _target.targeting.Remove(guid);
                _target = value;
                if (_target != null)
                {
                    _lastKnownTarget = _target;
                    _target.targeting.Add(guid);
                }
                if (TargetChanged != null)
                    TargetChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The last non-null Target; it is never cleared.
        /// </summary>
        internal Creature LastKnownTarget { get { return _lastKnownTarget; } }

        /// <summary>
        /// Reads the object class from the world object cached at construction.
        /// </summary>
        public bool CanAttack { get { return obj.ObjectClass == ObjectClass.Monster; } }

        /// <summary>
        /// Needs PluginCore.Current with a "Creature Database" component, because it is looked up
        /// by name on every read and write.
        /// </summary>
        public string BestDamage
        {
            get
            {
                return (PluginCore.Current["Creature Database"] as CreatureDB).GetVuln(Name);
            }
            set
            {
                if ((PluginCore.Current["Creature Database"] as CreatureDB).GetVuln(Name).Equals(value))
                    return;
                (PluginCore.Current["Creature Database"] as CreatureDB).SetVuln(Name, value);
                if (BestDamageChanged != null)
                    BestDamageChanged(this, EventArgs.Empty);
            }
        }

        public override string ToString()
        {
            // The cached Name serves after the creature has left the world.
            return Name + ": Dying " + Dying + ", Attacking " + (_target == null ? "Nothing" : _target.Name);
        }
        #endregion
    }
}
