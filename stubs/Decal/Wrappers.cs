// Stand-in for the Decal framework's wrappers: the character and world filters, world objects, game actions (hooks), hotkeys, enums and event args.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Decal.Filters;

namespace Decal.Adapter.Wrappers
{
    /// <summary>What a plugin reaches through PluginBase.Host.</summary>
    public class PluginHost
    {
        internal static readonly PluginHost Instance = new PluginHost();

        private readonly HooksWrapper actions = new HooksWrapper();
        private readonly RenderService render = new RenderService();
        private readonly DecalHandle decal = new DecalHandle();

        private PluginHost()
        {
        }

        public HooksWrapper Actions
        {
            get { return actions; }
        }

        public RenderService Render
        {
            get { return render; }
        }

        public DecalHandle Decal
        {
            get { return decal; }
        }
    }

    public class DecalHandle
    {
        internal DecalHandle()
        {
        }

        /// <summary>The game window. Any handle will do: the user32 stand-in knows one window only.</summary>
        public IntPtr Hwnd
        {
            // Always 1 in this stub; Decal gives the game client's actual window handle.
            get { return new IntPtr(1); }
        }
    }

    /// <summary>The logged-in character, as the host gives it (ClientHost.SetCharacter and friends).</summary>
    public class CharacterFilter
    {
        private readonly int[] shortcuts = new int[9];
        private readonly HashSet<int> knownSpells = new HashSet<int>();
        private readonly List<EnchantmentWrapper> enchantments = new List<EnchantmentWrapper>();
        private readonly SortedDictionary<int, SkillInfoWrapper> skills = new SortedDictionary<int, SkillInfoWrapper>();
        private int ageAtSet;
        private DateTime ageSetAt = DateTime.UtcNow;

        internal CharacterFilter()
        {
        }

        public int Id { get; internal set; }
        public string Name { get; internal set; }
        public string Server { get; internal set; }
        public int ServerPopulation { get; internal set; }
        /// <summary>3 once logged in.</summary>
        public int LoginStatus { get; internal set; }

        /// <summary>The character's age in seconds; it counts up in real time from the age the host set.</summary>
        public int Age
        {
            get { return ageAtSet + (int)(DateTime.UtcNow - ageSetAt).TotalSeconds; }
            internal set
            {
                ageAtSet = value;
                ageSetAt = DateTime.UtcNow;
            }
        }

        /// <summary>The object id in shortcut slot 0-8; 0 for an empty slot.</summary>
        public int Shortcut(int slot)
        {
            return slot >= 0 && slot < shortcuts.Length ? shortcuts[slot] : 0;
        }

        public bool IsSpellKnown(int spellId)
        {
            return knownSpells.Contains(spellId);
        }

        public IEnumerable<EnchantmentWrapper> Enchantments
        {
            get { return enchantments.ToArray(); }
        }

        public IEnumerable<SkillInfoWrapper> Skills
        {
            get { return new List<SkillInfoWrapper>(skills.Values); }
        }

        public event EventHandler LoginComplete;
        public event EventHandler<LogoffEventArgs> Logoff;
        public event EventHandler<ChangeEnchantmentsEventArgs> ChangeEnchantments;
        public event EventHandler<DeathEventArgs> Death;
        public event EventHandler<ChangeFellowshipEventArgs> ChangeFellowship;
        public event EventHandler<ChangeExperienceEventArgs> ChangeExperience;
        public event EventHandler<ChangeShortcutEventArgs> ChangeShortcut;
        public event EventHandler<SpellCastEventArgs> SpellCast;
        public event EventHandler ActionComplete;

        internal void Clear()
        {
            Id = 0;
            Name = null;
            Server = null;
            ServerPopulation = 0;
            LoginStatus = 0;
            Age = 0;
            Array.Clear(shortcuts, 0, shortcuts.Length);
            knownSpells.Clear();
            enchantments.Clear();
            skills.Clear();
            LoginComplete = null;
            Logoff = null;
            ChangeEnchantments = null;
            Death = null;
            ChangeFellowship = null;
            ChangeExperience = null;
            ChangeShortcut = null;
            SpellCast = null;
            ActionComplete = null;
        }

        internal void SetSkill(int id, TrainingType training)
        {
            Skill skill = CoreManager.Current.FileService.SkillTable.GetById(id);
            if (skill == null)
                throw new ArgumentException("No skill " + id + " in the skill table.");
            skills[id] = new SkillInfoWrapper(skill.Name, training);
        }

        internal void LearnSpell(int spellId)
        {
            knownSpells.Add(spellId);
        }

        internal void Login()
        {
            LoginStatus = 3;
            Raise(LoginComplete, EventArgs.Empty);
        }

        internal void LogOff()
        {
            Raise(Logoff, new LogoffEventArgs());
            LoginStatus = 0;
        }

        internal void AddEnchantment(EnchantmentWrapper enchantment)
        {
            enchantments.Add(enchantment);
            Raise(ChangeEnchantments, new ChangeEnchantmentsEventArgs(enchantment, 0));
        }

        internal void RemoveEnchantment(int spellId)
        {
            foreach (EnchantmentWrapper enchantment in enchantments.ToArray())
            {
                if (enchantment.SpellId != spellId)
                    continue;
                enchantments.Remove(enchantment);
                Raise(ChangeEnchantments, new ChangeEnchantmentsEventArgs(enchantment, 1));
            }
        }

        internal void SetShortcut(int slot, int id)
        {
            if (slot < 0 || slot >= shortcuts.Length)
                throw new ArgumentOutOfRangeException("slot", "Shortcut slots are 0-8.");
            shortcuts[slot] = id;
            Raise(ChangeShortcut, new ChangeShortcutEventArgs());
        }

        internal void RaiseDeath()
        {
            Raise(Death, new DeathEventArgs());
        }

        internal void RaiseChangeFellowship(FellowshipEventType type, int id)
        {
            Raise(ChangeFellowship, new ChangeFellowshipEventArgs(type, id));
        }

        internal void RaiseChangeExperience(PlayerXPEventType type, int amount)
        {
            Raise(ChangeExperience, new ChangeExperienceEventArgs(type, amount));
        }

        internal void RaiseSpellCast(int spellId, int targetId)
        {
            Raise(SpellCast, new SpellCastEventArgs(spellId, targetId));
        }

        internal void RaiseActionComplete()
        {
            Raise(ActionComplete, EventArgs.Empty);
        }

        private void Raise(EventHandler handler, EventArgs e)
        {
            if (handler != null)
                handler(this, e);
        }

        private void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
                handler(this, e);
        }
    }

    /// <summary>The known world objects: one WorldObject instance per id, in the order they were added.</summary>
    public class WorldFilter
    {
        private readonly List<WorldObject> objects = new List<WorldObject>();
        private readonly Dictionary<int, WorldObject> byId = new Dictionary<int, WorldObject>();

        internal WorldFilter()
        {
        }

        /// <summary>The object with this id, or null when it is unknown.</summary>
        public WorldObject this[int id]
        {
            get
            {
                WorldObject wo;
                return byId.TryGetValue(id, out wo) ? wo : null;
            }
        }

        public WorldObjectCollection GetAll()
        {
            return Select(wo => true);
        }

        /// <summary>What the character holds, directly or in a pack it holds.</summary>
        public WorldObjectCollection GetInventory()
        {
            int me = CoreManager.Current.CharacterFilter.Id;
            return Select(wo => wo.Id != me && (wo.Container == me || (this[wo.Container] != null && this[wo.Container].Container == me)));
        }

        public WorldObjectCollection GetByContainer(int containerId)
        {
            return Select(wo => wo.Container == containerId);
        }

        public WorldObjectCollection GetByObjectClass(ObjectClass objectClass)
        {
            return Select(wo => wo.ObjectClass == objectClass);
        }

        public WorldObjectCollection GetByName(string name)
        {
            return Select(wo => wo.Name == name);
        }

        /// <summary>Straight-line distance in map units (EastWest, NorthSouth); double.MaxValue when either object is unknown.</summary>
        public double Distance(int id1, int id2)
        {
            WorldObject a = this[id1], b = this[id2];
            if (a == null || b == null)
                return double.MaxValue;
            double dx = a.Coordinates().EastWest - b.Coordinates().EastWest;
            double dy = a.Coordinates().NorthSouth - b.Coordinates().NorthSouth;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>The same as Distance(id1, id2).</summary>
        public double Distance(int id1, int id2, bool flag)
        {
            return Distance(id1, id2);
        }

        public event EventHandler<ChangeObjectEventArgs> ChangeObject;
        public event EventHandler<CreateObjectEventArgs> CreateObject;
        public event EventHandler<ReleaseObjectEventArgs> ReleaseObject;

        internal void Clear()
        {
            objects.Clear();
            byId.Clear();
            ChangeObject = null;
            CreateObject = null;
            ReleaseObject = null;
        }

        /// <summary>Adds the object without raising CreateObject.</summary>
        internal void Add(WorldObject wo)
        {
            if (byId.ContainsKey(wo.Id))
                throw new ArgumentException("There is already an object " + wo.Id + ".");
            objects.Add(wo);
            byId.Add(wo.Id, wo);
        }

        internal void RaiseCreate(WorldObject wo)
        {
            EventHandler<CreateObjectEventArgs> handler = CreateObject;
            if (handler != null)
                handler(this, new CreateObjectEventArgs(wo));
        }

        internal void RaiseChange(WorldObject wo, WorldChangeType change)
        {
            EventHandler<ChangeObjectEventArgs> handler = ChangeObject;
            if (handler != null)
                handler(this, new ChangeObjectEventArgs(wo, change));
        }

        internal void Release(WorldObject wo)
        {
            objects.Remove(wo);
            byId.Remove(wo.Id);
            EventHandler<ReleaseObjectEventArgs> handler = ReleaseObject;
            if (handler != null)
                handler(this, new ReleaseObjectEventArgs(wo));
        }

        private WorldObjectCollection Select(Predicate<WorldObject> match)
        {
            return new WorldObjectCollection(objects.FindAll(match));
        }
    }

    /// <summary>A snapshot of world objects, taken when the filter was asked.</summary>
    public class WorldObjectCollection : IEnumerable<WorldObject>
    {
        private readonly List<WorldObject> items;

        internal WorldObjectCollection(List<WorldObject> items)
        {
            this.items = items;
        }

        public IEnumerator<WorldObject> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>
    /// One object of the game world. Values are kept by key; a missing long or double reads 0 (or the default given),
    /// a missing string reads "".
    /// </summary>
    public class WorldObject
    {
        private readonly Dictionary<LongValueKey, int> longs = new Dictionary<LongValueKey, int>();
        private readonly Dictionary<DoubleValueKey, double> doubles = new Dictionary<DoubleValueKey, double>();
        private readonly Dictionary<StringValueKey, string> strings = new Dictionary<StringValueKey, string>();
        private double eastWest, northSouth;

        public WorldObject(int id, string name, ObjectClass objectClass)
        {
            Id = id;
            Name = name;
            ObjectClass = objectClass;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public ObjectClass ObjectClass { get; private set; }
        /// <summary>The id of the holder; 0 for none.</summary>
        public int Container { get; set; }
        /// <summary>The icon number without the 0x06000000 prefix.</summary>
        public int Icon { get; set; }
        public bool HasIdData { get; set; }

        public CoordsObject Coordinates()
        {
            return new CoordsObject(eastWest, northSouth);
        }

        public int Values(LongValueKey key)
        {
            return Values(key, 0);
        }

        public int Values(LongValueKey key, int defaultValue)
        {
            int value;
            return longs.TryGetValue(key, out value) ? value : defaultValue;
        }

        public double Values(DoubleValueKey key)
        {
            return Values(key, 0.0);
        }

        public double Values(DoubleValueKey key, double defaultValue)
        {
            double value;
            return doubles.TryGetValue(key, out value) ? value : defaultValue;
        }

        public string Values(StringValueKey key)
        {
            string value;
            return strings.TryGetValue(key, out value) ? value : "";
        }

        public bool Exists(LongValueKey key)
        {
            return longs.ContainsKey(key);
        }

        public bool Exists(DoubleValueKey key)
        {
            return doubles.ContainsKey(key);
        }

        /// <summary>
        /// Sets values from "Key=value" texts, where Key is a LongValueKey, DoubleValueKey or StringValueKey name
        /// (e.g. "CurrentMana=5", "ManaRateOfChange=-0.05"), or Container, Icon, EastWest or NorthSouth.
        /// Integers may be written in hex with "0x"; numbers use the invariant culture.
        /// </summary>
        public void SetValues(params string[] fields)
        {
            // SetValues and SetValue exist only in this stub, as the host's way to fill an object;
            // Decal's WorldObject only reads the values the game sends.
            foreach (string field in fields)
            {
                int split = field.IndexOf('=');
                if (split <= 0)
                    throw new ArgumentException("A value must read Key=value: " + field);
                if (!SetValue(field.Substring(0, split).Trim(), field.Substring(split + 1)))
                    throw new ArgumentException("Unknown value key: " + field.Substring(0, split));
            }
        }

        /// <summary>Sets one "Key=value" text; false when the key is no value of an object.</summary>
        internal bool SetValue(string name, string text)
        {
            LongValueKey longKey;
            DoubleValueKey doubleKey;
            StringValueKey stringKey;
            if (name == "Container")
                Container = ParseInt(text);
            else if (name == "Icon")
                Icon = ParseInt(text);
            else if (name == "EastWest")
                eastWest = ParseDouble(text);
            else if (name == "NorthSouth")
                northSouth = ParseDouble(text);
            else if (Enum.TryParse(name, false, out longKey) && Enum.IsDefined(typeof(LongValueKey), longKey))
                longs[longKey] = ParseInt(text);
            else if (Enum.TryParse(name, false, out doubleKey) && Enum.IsDefined(typeof(DoubleValueKey), doubleKey))
                doubles[doubleKey] = ParseDouble(text);
            else if (Enum.TryParse(name, false, out stringKey) && Enum.IsDefined(typeof(StringValueKey), stringKey))
                strings[stringKey] = text;
            else
                return false;
            return true;
        }

        private static int ParseInt(string text)
        {
            return unchecked((int)MessageStruct.ParseInteger(text));
        }

        private static double ParseDouble(string text)
        {
            return double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    public class CoordsObject
    {
        internal CoordsObject(double eastWest, double northSouth)
        {
            EastWest = eastWest;
            NorthSouth = northSouth;
        }

        public double EastWest { get; private set; }
        public double NorthSouth { get; private set; }
    }

    /// <summary>
    /// The game's state and actions. Every action the plugin asks for is written to the host's output
    /// (ClientHost.Lines); the game's answer is the host's to give.
    /// </summary>
    public class HooksWrapper
    {
        private readonly IndexedInt<SkillType> skill = new IndexedInt<SkillType>();
        private readonly IndexedInt<SkillType> skillTotalXP = new IndexedInt<SkillType>();
        private readonly IndexedInt<VitalType> vital = new IndexedInt<VitalType>();

        internal HooksWrapper()
        {
            Clear();
            Region3D = new Rectangle(Point.Empty, ClientHost.DefaultSize);
        }

        public int CurrentSelection { get; internal set; }
        public CombatState CombatMode { get; internal set; }
        public Rectangle Region3D { get; internal set; }
        public int Landcell { get; internal set; }
        public double HeadingRadians { get; internal set; }

        /// <summary>Current skill levels by SkillType (skill-table id + 50).</summary>
        public IndexedInt<SkillType> Skill
        {
            get { return skill; }
        }

        public IndexedInt<SkillType> SkillTotalXP
        {
            get { return skillTotalXP; }
        }

        public IndexedInt<VitalType> Vital
        {
            get { return vital; }
        }

        /// <summary>Writes "chat COLOR TEXT".</summary>
        public void AddChatText(string text, int color)
        {
            ClientHost.Write("chat " + Number(color) + " " + text);
        }

        public void CastSpell(int spellId, int targetId)
        {
            ClientHost.Write("cast " + Number(spellId) + " " + Number(targetId));
        }

        /// <summary>UseItem(id, 0) uses the item; UseItem(id, 1) uses it on the current selection.</summary>
        public void UseItem(int id, int flag)
        {
            if (flag == 1)
                ClientHost.Write("useon " + Number(id) + " " + Number(CurrentSelection));
            else
                ClientHost.Write("use " + Number(id));
        }

        public void SetCombatMode(CombatState mode)
        {
            ClientHost.Write("combat " + mode);
            CombatMode = mode;
        }

        public void RequestId(int id)
        {
            ClientHost.Write("identify " + Number(id));
        }

        public void SelectItem(int id)
        {
            ClientHost.Write("select " + Number(id));
            Select(id);
        }

        internal void Select(int id)
        {
            CurrentSelection = id;
            CoreManager.Current.RaiseItemSelected(new ItemSelectedEventArgs(id));
        }

        internal void Clear()
        {
            CurrentSelection = 0;
            CombatMode = CombatState.Peace;
            Landcell = 0;
            HeadingRadians = 0;
            skill.Clear();
            skillTotalXP.Clear();
            vital.Clear();
        }

        private static string Number(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Integers by key (SkillType, VitalType); an unset key reads 0.</summary>
    public class IndexedInt<TKey>
    {
        private readonly Dictionary<TKey, int> values = new Dictionary<TKey, int>();

        internal IndexedInt()
        {
        }

        public int this[TKey key]
        {
            get
            {
                int value;
                return values.TryGetValue(key, out value) ? value : 0;
            }
            internal set { values[key] = value; }
        }

        internal void Clear()
        {
            values.Clear();
        }
    }

    public class HotkeySystem
    {
        private readonly List<string> titles = new List<string>();

        internal HotkeySystem()
        {
        }

        public event EventHandler<HotkeyEventArgs> Hotkey;

        public bool Exists(string title)
        {
            return titles.Contains(title);
        }

        public void AddHotkey(string plugin, string title, string description)
        {
            if (!titles.Contains(title))
                titles.Add(title);
        }

        internal bool Raise(string title)
        {
            HotkeyEventArgs e = new HotkeyEventArgs(title);
            EventHandler<HotkeyEventArgs> handler = Hotkey;
            if (handler != null)
                handler(this, e);
            return e.Eat;
        }

        internal void Clear()
        {
            titles.Clear();
            Hotkey = null;
        }
    }

    public class EnchantmentWrapper
    {
        private readonly DateTime expires;

        internal EnchantmentWrapper(int spellId, int family, double duration, int secondsRemaining, double adjustment)
        {
            SpellId = spellId;
            Family = family;
            Duration = duration;
            Adjustment = adjustment;
            expires = secondsRemaining < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddSeconds(secondsRemaining);
        }

        public int SpellId { get; private set; }
        public int Family { get; private set; }
        /// <summary>Total seconds; -1 for none.</summary>
        public double Duration { get; private set; }
        public double Adjustment { get; private set; }

        /// <summary>Seconds left, counting down in real time; -1 for none.</summary>
        public int TimeRemaining
        {
            get
            {
                if (expires == DateTime.MaxValue)
                    return -1;
                return Math.Max(0, (int)Math.Ceiling((expires - DateTime.UtcNow).TotalSeconds));
            }
        }
    }

    public class SkillInfoWrapper
    {
        internal SkillInfoWrapper(string name, TrainingType training)
        {
            Name = name;
            Training = training;
        }

        public string Name { get; private set; }
        public TrainingType Training { get; private set; }
    }

    public class LogoffEventArgs : EventArgs
    {
        internal LogoffEventArgs()
        {
        }
    }

    public class DeathEventArgs : EventArgs
    {
        internal DeathEventArgs()
        {
        }
    }

    public class ChangeShortcutEventArgs : EventArgs
    {
        internal ChangeShortcutEventArgs()
        {
        }
    }

    public class ReleaseObjectEventArgs : EventArgs
    {
        internal ReleaseObjectEventArgs(WorldObject released)
        {
            Released = released;
        }

        public WorldObject Released { get; private set; }
    }

    public class CreateObjectEventArgs : EventArgs
    {
        internal CreateObjectEventArgs(WorldObject created)
        {
            New = created;
        }

        public WorldObject New { get; private set; }
    }

    public class ChangeObjectEventArgs : EventArgs
    {
        internal ChangeObjectEventArgs(WorldObject changed, WorldChangeType change)
        {
            Changed = changed;
            Change = change;
        }

        public WorldObject Changed { get; private set; }
        public WorldChangeType Change { get; private set; }
    }

    public class ChangeEnchantmentsEventArgs : EventArgs
    {
        internal ChangeEnchantmentsEventArgs(EnchantmentWrapper enchantment, int type)
        {
            Enchantment = enchantment;
            Type = type;
        }

        public EnchantmentWrapper Enchantment { get; private set; }
        /// <summary>0 when the enchantment was added, 1 when it was removed.</summary>
        public int Type { get; private set; }
    }

    public class ChangeExperienceEventArgs : EventArgs
    {
        internal ChangeExperienceEventArgs(PlayerXPEventType type, int amount)
        {
            Type = type;
            Amount = amount;
        }

        public PlayerXPEventType Type { get; private set; }
        public int Amount { get; private set; }
    }

    public class ChangeFellowshipEventArgs : EventArgs
    {
        internal ChangeFellowshipEventArgs(FellowshipEventType type, int id)
        {
            Type = type;
            Id = id;
        }

        public FellowshipEventType Type { get; private set; }
        public int Id { get; private set; }
    }

    public class HotkeyEventArgs : EventArgs
    {
        internal HotkeyEventArgs(string title)
        {
            Title = title;
        }

        public string Title { get; private set; }
        public bool Eat { get; set; }
    }

    public class ItemSelectedEventArgs : EventArgs
    {
        internal ItemSelectedEventArgs(int itemGuid)
        {
            ItemGuid = itemGuid;
        }

        public int ItemGuid { get; private set; }
    }

    public class RegionChange3DEventArgs : EventArgs
    {
        internal RegionChange3DEventArgs(Rectangle rect)
        {
            Rect = rect;
        }

        public Rectangle Rect { get; private set; }
    }

    public class SpellCastEventArgs : EventArgs
    {
        internal SpellCastEventArgs(int spellId, int targetId)
        {
            SpellId = spellId;
            TargetId = targetId;
        }

        public int SpellId { get; private set; }
        public int TargetId { get; private set; }
    }

    /// <summary>Melee and Missile are there for the host; the plugin uses Peace and Magic.</summary>
    public enum CombatState
    {
        Peace = 1,
        Melee = 2,
        Missile = 4,
        Magic = 8
    }

    /// <summary>Unknown is there for the host (objects of no class the plugin knows).</summary>
    public enum ObjectClass
    {
        /// <summary>
        /// This stub's ObjectClass has only some of Decal's members; Decal's also has classes such
        /// as Jewelry, Container and Gem.
        /// </summary>
        Unknown = 0,
        Monster,
        Player,
        Npc,
        Vendor,
        MeleeWeapon,
        MissileWeapon,
        WandStaffOrb,
        Armor,
        Clothing,
        Corpse,
        HealingKit
    }

    public enum TrainingType
    {
        Unusable = 0,
        Untrained = 1,
        Trained = 2,
        Specialized = 3
    }

    public enum LongValueKey
    {
        /// <summary>
        /// Only a small part of Decal's long keys are here. A Decal key name missing from this list
        /// makes SetValue return false, and SetValues then throws ArgumentException.
        /// </summary>
        CurrentlyWornLocation = 1,
        EquippedSlots,
        EquipSkill,
        MaximumMana,
        CurrentMana,
        Value,
        UsesRemaining,
        StructureRemaining,
        StackMax,
        StackCount,
        Imbued,
        Landblock
    }

    public enum DoubleValueKey
    {
        ManaRateOfChange = 1,
        ElementalDamageVersusMonsters,
        ManaCBonus
    }

    public enum StringValueKey
    {
        FullDescription = 1
    }

    /// <summary>The value is the skill-table id + 50.</summary>
    public enum SkillType
    {
        ManaConversion = 16 + 50,
        HealingSkill = 21 + 50,
        CreatureEnchantment = 31 + 50,
        ItemEnchantment = 32 + 50,
        LifeMagic = 33 + 50,
        WarMagic = 34 + 50
    }

    public enum VitalType
    {
        MaximumHealth = 1,
        CurrentHealth,
        MaximumStamina,
        CurrentStamina,
        MaximumMana,
        CurrentMana
    }

    /// <summary>The values WorldObject.Values(LongValueKey.Imbued) gives.</summary>
    public enum ImbueEffectType
    {
        SlashingVulnerability = 1,
        PiercingVulnerability = 2,
        BludgeoningVulnerability = 4,
        FireVulnerability = 8,
        ColdVulnerability = 16,
        AcidVulnerability = 32,
        LightningVulnerability = 64
    }

    public enum FellowshipEventType
    {
        Create = 1,
        Recruit,
        Disband,
        Quit,
        Dismiss
    }

    public enum PlayerXPEventType
    {
        Total = 1
    }

    public enum WorldChangeType
    {
        StorageChange = 1,
        SizeChange
    }
}
