/*
 * Tracks the buffs on the character and its items, decides which configured buff is due next, and
 * casts it once a second while buffing is enabled or a rebuff has been forced. Startup fetches the
 * equipment, vitals, item-enchant and spellcaster components, loads the saved profiles, and seeds
 * activeBuffs from existing item enchantments and then from the character's enchantments. It also
 * registers hotkeys, a chat command and an options page. activeBuffs is the shared state:
 * enchantment events, item-enchant casts and the timer add, replace and drop entries, while
 * NextBuff, IsDue, BuffsDue and TimeTillBuff only read it. A buff counts as due when it is
 * missing, weaker than the best castable spell, cast before the last forced rebuff, or has under
 * 300 seconds left.
 */
using System;
using System.Collections.Generic;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Filters;

namespace ACPlus
{
    /// <summary>
    /// Manages buff profiles and actively casts buffs on an interval or when forced to recast.
    /// </summary>
    [FriendlyName("Buffs Manager")]
    public class BuffManager : PluginComponent
    {
        /// <summary>
        /// Spell table, used to look up each spell's difficulty and school.
        /// </summary>
        private FileService fs = CoreManager.Current.Filter<FileService>();
        private WorldFilter wf = CoreManager.Current.WorldFilter;
        private CharacterFilter cf = CoreManager.Current.CharacterFilter;
        /// <summary>
        /// Sibling components fetched by name in Startup. They stay null until then, and the `as`
        /// casts give null if the component found has another type.
        /// </summary>
        private VitalsMonitor _vitalsMonitor;
        private SpellCaster _spellCaster;
        private ItemEnchants _itemEnchants;
        private Equipment _equipment;

        /// <summary>
        /// Profiles keyed by name. Keys must match each profile's Name, and profile_NameChanged
        /// keeps them matching after a rename.
        /// </summary>
        private Dictionary<string, BuffProfile> profiles = new Dictionary<string,BuffProfile>();
        /// <summary>
        /// Profile whose buffs NextBuff, IsDue and BuffsDue consider. It follows _activeProfileOpt
        /// through that option's Changed handler.
        /// </summary>
        private BuffProfile _activeProfile;
        private bool paused;
        /// <summary>
        /// Set by ForceRebuff so Checkbuffs runs even with the enabled option off. Checkbuffs
        /// clears it once no buff is due, and StopBuffing clears it as well.
        /// </summary>
        private bool forcedBuffing;
        /// <summary>
        /// Known buffs keyed by spell and target. Item enchants are keyed with the item id;
        /// character enchantments use the one-argument Buff constructor. Removals are collected
        /// first and applied after the loop, because changing a Dictionary while enumerating it
        /// throws.
        /// </summary>
        private Dictionary<Buff, ActiveBuff> activeBuffs = new Dictionary<Buff, ActiveBuff>();
        /// <summary>
        /// A Windows Forms timer, so OnTimer runs on the UI thread every 1000 ms.
        /// </summary>
        private System.Windows.Forms.Timer ticker;
        private OptionGroupList _profileOpts;
        private Option<string> _activeProfileOpt;
        /// <summary>
        /// Character age at the last forced rebuff. IsDue treats any non-permanent buff cast before
        /// it as due; StopBuffing resets it to 0.
        /// </summary>
        private int lastForceRebuff;
        /// <summary>
        /// Persisted option. When it is false, only a forced rebuff lets Checkbuffs cast.
        /// </summary>
        private Option<bool> enabled;
        /// <summary>
        /// The success rate passed to GetBestSpell by CastBuff, IsDue, NextBuff and
        /// RefreshActiveBuffs, so a buff is judged against the same best spell CastBuff picks.
        /// </summary>
        private static int buffsuccessRate = 60;
        /// <summary>
        /// When set, OnTimer uses each stacking gem whose enchantment count is zero on every tick
        /// until the count rises.
        /// </summary>
        private Option<bool> useGems;
        /// <summary>
        /// True from death until the lifestone-protection chat text appears. Gem use is held off
        /// while it is set.
        /// </summary>
        private bool lsProtection;
        /// <summary>
        /// Number of active enchantments with spell id 3810. It is recounted by a full
        /// RefreshActiveBuffs and adjusted by OnChangeEnchantments; zero allows the gem to be used.
        /// </summary>
        private int asheronCast;
        private int blackmoorCast;
        internal static double ageError = 0.898;
        /// <summary>
        /// Set by HandleLogin and reset to 1.0 by Shutdown.
        /// </summary>
        internal static double durationModifier = 1.0;
        /// <summary>
        /// Inventory items matched by exact name at Startup. Either is null if not found, which
        /// stops OnTimer from using it.
        /// </summary>
        private WorldObject blackmoorGem;
        private WorldObject asheronGem;

        /// <summary>
        /// Occurs when the active buff profile is changed.
        /// </summary>
        public event EventHandler BuffProfileChanged;

        public BuffManager()
        {
            // Registered in the constructor rather than Startup, and Shutdown does not remove it.
            Core.AddEventHandler(new MessageHandler(HandleLogin), 19);
        }

        /// <summary>
        /// Order matters here. Sibling components are fetched before their events are hooked, and
        /// profiles are loaded before the active one is looked up. Existing item enchants are
        /// seeded before RefreshActiveBuffs merges in character enchantments. OnTimer is attached
        /// only after _activeProfile has been set.
        /// </summary>
        internal override void Startup()
        {
            OptionGroup buffOptions = Core.CharacterOptions.AddGroup("buffs");
            _equipment = Core["Equipment Manager"] as Equipment;
            _vitalsMonitor = Core["Vitals Monitor"] as VitalsMonitor;
            _itemEnchants = Core["Item Enchantments"] as ItemEnchants;
            _spellCaster = Core["Spellcaster"] as SpellCaster;

            _profileOpts = buffOptions.AddGroupList("profiles");

            ticker = new System.Windows.Forms.Timer();
            ticker.Interval = 1000;

            enabled = buffOptions.Add<bool>("enabled", false);
            useGems = buffOptions.Add<bool>("usegems", false);

            // Any of these three message types drops every non-item buff and rebuilds the table
            // from the character's current enchantments.
            Core.AddEventHandler(new MessageHandler(OnRemoveAllBuffs), 0x2C5, 0x2C6, 0x2C8);

            // The hotkeys and the /buff command call the same public methods other code uses.
            Core.AddHotkey("BuffAll", "Recast all buffs", new HotkeyHandler(ForceRebuff));
            Core.AddHotkey("BuffOne", "Casts whichever buff is next to expire", new HotkeyHandler(CastBuff));
            Core.AddHotkey("StopBuffing", "Stops a rebuff", new HotkeyHandler(StopBuffing));
            Core.AddHotkey("PauseBuffing", "Pauses/Resumes buffing", new HotkeyHandler(TogglePaused));
            Core.AddCommandHandler("buff", "Forces a re-buff now.", delegate(string command)
            {
                ForceRebuff();
            });

            // This timer will tick every second to see when a buff is next due for casting.
            ticker.Start();

            // Find the stacking gems in the backpack
            asheronGem = null;
            blackmoorGem = null;
            // Scans the whole inventory; if several items share a name, the last one found is
            // kept.
            foreach (WorldObject obj in wf.GetInventory())
            {
                if (obj.Name.Equals("Asheron's Benediction"))
                    asheronGem = obj;
                if (obj.Name.Equals("Blackmoor's Favor"))
                    blackmoorGem = obj;
            }

            // Load all currently configured profiles
            profiles.Clear();
            // Each saved profile is wrapped and hooked for renames so the dictionary stays keyed
            // by Name.
            foreach (string profileName in _profileOpts.Keys)
            {
                profiles.Add(profileName, new BuffProfile(_profileOpts[profileName]));
                profiles[profileName].NameChanged += profile_NameChanged;
            }

            // Set the active profile to the saved one - creating it if needed.
            _activeProfileOpt = buffOptions.Add<string>("activeprofile", "Default");
            // The option is used as the profile name. On a first run with no profiles this creates
            // and registers "Default".
            if (!_profileOpts.Contains(_activeProfileOpt))
            {
                profiles.Add(_activeProfileOpt, new BuffProfile(_profileOpts.Add(_activeProfileOpt)));
                profiles[_activeProfileOpt].NameChanged += profile_NameChanged;
            }
            // At this point the saved name is certain to be in profiles, so the lookup cannot
            // miss.
            _activeProfile = profiles[_activeProfileOpt];

            ticker.Tick += new EventHandler(OnTimer);

            // These three hooks and the option's Changed hook are the ones Shutdown removes.
            _itemEnchants.ItemEnchantCast += new EventHandler<ItemEnchantEventArgs>(itemEnchants_ItemEnchantCast);
            cf.ChangeEnchantments += new EventHandler<ChangeEnchantmentsEventArgs>(OnChangeEnchantments);
            cf.Death += new EventHandler<DeathEventArgs>(OnDeath);

            // Clears lsProtection when the end-of-protection text appears, whichever of the two
            // phrasings is used.
            Core.AddChatMessageHandler(-1, "You(('re no longer protected by)|(r actions have dispelled)) the Lifestone's magic!", delegate
            {
                lsProtection = false;
                return false;
            });

            _activeProfileOpt.Changed += new EventHandler(_activeProfileOpt_Changed);
            
            // Run through the enchantments we have already, as we can't really track them over plugin restarts.
            foreach (WorldObject item in _itemEnchants.EnchantedItems)
            {
                foreach (Spell spell in _itemEnchants.Enchants(item))
                {
                    // Item enchants present before Startup take their cast time from _itemEnchants
                    // rather than the current age, so their remaining time is measured from when
                    // they were actually cast.
                    Buff b = new Buff(Spells.Get(spell.Id), item.Id);
                    ActiveBuff ab = new ActiveBuff(Spells.Get(spell.Id), spell.Id, item.Id, _itemEnchants.GetCastTime(item, spell));
                    // The indexer overwrites a duplicate key, where Add would throw.
                    activeBuffs[b] = ab;
                }
            }            
            // SpellName.None drops all non-item entries, resets both stacking counts and rebuilds
            // from every current character enchantment.
            RefreshActiveBuffs(SpellName.None);

            Core.OptionsWindow.Add(new BuffOptions(buffOptions) { Manager = this });
        }

        /// <summary>
        /// Unhooks the events Startup hooked and clears the tables. Removing with a new delegate
        /// works because delegates to the same instance method compare equal.
        /// </summary>
        internal override void Shutdown()
        {
            ticker.Tick -= new EventHandler(OnTimer);
            _itemEnchants.ItemEnchantCast -= new EventHandler<ItemEnchantEventArgs>(itemEnchants_ItemEnchantCast);
            cf.ChangeEnchantments -= new EventHandler<ChangeEnchantmentsEventArgs>(OnChangeEnchantments);
            _activeProfileOpt.Changed -= new EventHandler(_activeProfileOpt_Changed);
            cf.Death -= new EventHandler<DeathEventArgs>(OnDeath);
            ticker.Stop();
            profiles.Clear();
            activeBuffs.Clear();
            _activeProfile = null;
            durationModifier = 1.0;
        }

        private void OnDeath(object sender, DeathEventArgs e)
        {
            // Holds off gem use in OnTimer until the lifestone chat message clears the flag.
            lsProtection = true;
        }

        public void HandleLogin(Message message)
        {
            // Walks the message's dword properties. For key 238 it sets durationModifier to 1 +
            // 0.2 × value; for example, a value of 3 gives 1.6. If the key is absent, the previous
            // modifier is kept.
            MessageStruct properties = ((MessageStruct)message).Value<MessageStruct>("properties");
            int count = properties.Value<short>("dwordCount");
            for (int i = 0; i < count; i++)
            {
                int key = properties.Value<MessageStruct>("dwords").Value<MessageStruct>(i).Value<int>("key");
                if (key == 238)
                {
                    durationModifier = 1.0 + (0.2 * properties.Value<MessageStruct>("dwords").Value<MessageStruct>(i).Value<int>("value"));
                }
            }
        }

        /// <summary>
        /// Creates a new buff profile.
        /// </summary>
        /// <param name="name">The name of the profile to create</param>
        /// <returns>The <see cref="BuffProfile"/>.</returns>
        public BuffProfile Create(string name)
        {
            // Duplicate names are rejected before anything is added, so the option group and the
            // dictionary stay in step.
            if (profiles.ContainsKey(name))
            {
                throw new ArgumentException("A profile already exists with that name.");
            }
            BuffProfile profile = new BuffProfile(_profileOpts.Add(name));
            profiles.Add(name, profile);
            profile.NameChanged += profile_NameChanged;
            return profile;
        }

        /// <summary>
        /// A renamed profile is filed again under its new name, and the active one is remembered
        /// by it.
        /// </summary>
        private void profile_NameChanged(object sender, EventArgs e)
        {
            BuffProfile profile = sender as BuffProfile;
            // Iterates a copy of the keys because entries are removed during the loop. Every key
            // pointing at this profile is dropped, whatever its old name, before it is re-added
            // under the new one; Add throws if another profile already uses that name.
            foreach (string name in new List<string>(profiles.Keys))
                if (profiles[name] == profile)
                    profiles.Remove(name);
            profiles.Add(profile.Name, profile);
            // Runs after the re-add, so that any lookup the option's Changed handler does by the
            // new name succeeds.
            if (profile == _activeProfile)
                _activeProfileOpt.Value = profile.Name;
        }

        private void _activeProfileOpt_Changed(object sender, EventArgs e)
        {
            // The dictionary indexer throws KeyNotFoundException for a name that is not in
            // profiles.
            _activeProfile = this[_activeProfileOpt];
        }

        private void itemEnchants_ItemEnchantCast(object sender, ItemEnchantEventArgs e)
        {
            Buff buff = new Buff(Spells.Get(e.Spell.Id), e.Item.Id);
            // Remove before Add, because Add throws on an existing key. The new entry is stamped
            // with the current character age as its cast time.
            if (activeBuffs.ContainsKey(buff))
            {
                activeBuffs.Remove(buff);
            }
            activeBuffs.Add(buff, new ActiveBuff(Spells.Get(e.Spell.Id), e.Spell.Id, e.Item.Id, cf.Age));
        }

        private void OnRemoveAllBuffs(Message message)
        {
            RefreshActiveBuffs(SpellName.None);
        }

        /// <summary>
        /// With None, it clears every non-item entry and both stacking counts, then rebuilds from
        /// all character enchantments. With a specific spell, it drops only that spell's entry and
        /// re-reads the enchantments of the same family.
        /// </summary>
        private void RefreshActiveBuffs(SpellName toCheck)
        {
            // removed anything that isn't an item enchant
            if (toCheck == SpellName.None)
            {
                List<Buff> deadBuffs = new List<Buff>();
                foreach (Buff buff in activeBuffs.Keys)
                {
                    ActiveBuff active = activeBuffs[buff];
                    if (!active.ItemEnchant)
                    {
                        deadBuffs.Add(buff);
                    }
                }
                foreach (Buff buff in deadBuffs)
                {
                    activeBuffs.Remove(buff);
                }
                asheronCast = 0;
                blackmoorCast = 0;
            }
            else
            {
                // The one-argument Buff is the key that character enchantments are stored under
                // below.
                activeBuffs.Remove(new Buff(toCheck));
            }
            foreach (EnchantmentWrapper spell in cf.Enchantments)
            {
                // Stacking enchantments are counted only on a full refresh; otherwise
                // OnChangeEnchantments adjusts the counts one at a time.
                if (toCheck == SpellName.None)
                {
                    if (spell.SpellId == 3810) // Asheron's stacking
                    {
                        asheronCast++;
                        continue;
                    }
                    if (spell.SpellId == 3811) // Blackmoor's stacking
                    {
                        blackmoorCast++;
                        continue;
                    }
                }
                else if (spell.Family != Spells.GetSpellFamily(toCheck))
                    continue;
                // Enchantments that map to no known buff name are ignored.
                SpellName active = Spells.Get(spell.SpellId);
                if (active != SpellName.None)
                {
                    // Entries with 0–299 seconds left are skipped, so a buff near expiry reads as
                    // missing and becomes due. For example, 120 is skipped and 301 is kept;
                    // negative values such as -1 pass.
                    if (spell.TimeRemaining < 300 && spell.TimeRemaining >= 0)
                    {
                        continue;
                    }
                    int best = Spells.GetBestSpell(active, buffsuccessRate);
                    // With no castable spell, bestdiff is 0, so every enchantment passes the first
                    // strength test below.
                    int bestdiff = best == -1 ? 0 : fs.SpellTable.GetById(best).Difficulty;
                    Buff newBuff = new Buff(active);
                    // Several enchantments can map to one buff. An entry at least as strong as the
                    // best castable spell, or at least as strong as the tracked one, replaces it
                    // when it has -1 left or expires sooner; one at least as strong as the best
                    // also replaces a tracked one weaker than the best. The tracked entry is then
                    // the one that runs out first among those, so the rebuff isn't delayed by a
                    // longer one.
                    if (activeBuffs.ContainsKey(newBuff))
                    {
                        if (fs.SpellTable.GetById(spell.SpellId).Difficulty >= bestdiff)
                        {
                            if (activeBuffs[newBuff].Difficulty < bestdiff || spell.TimeRemaining == -1 || activeBuffs[newBuff].TimeRemaining > spell.TimeRemaining)
                            {
                                activeBuffs[newBuff] = new ActiveBuff(spell, cf.Id);
                            }
                        }
                        else if (activeBuffs[newBuff].Difficulty > fs.SpellTable.GetById(spell.SpellId).Difficulty)
                        {
                        }
                        else
                        {
                            if (spell.TimeRemaining == -1 || activeBuffs[newBuff].TimeRemaining > spell.TimeRemaining)
                            {
                                activeBuffs[newBuff] = new ActiveBuff(spell, cf.Id);
                            }
                        }
                    }
                    else
                    {
                        // The first enchantment seen for a buff is taken as is.
                        activeBuffs.Add(newBuff, new ActiveBuff(spell, cf.Id));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether auto buffing is paused.
        /// </summary>
        public bool Paused
        {
            get { return paused; }
            set { paused = value; }
        }

        /// <summary>
        /// Gets the number of buffs that are due for casting immediately.
        /// </summary>
        public int BuffsDue
        {
            // Counts the active profile's buffs for which IsDue holds; the count is 0 when there
            // is no active profile.
            get
            {
                int count = 0;
                if (_activeProfile != null)
                {
                    foreach (Buff buff in _activeProfile.Buffs)
                    {
                        if (IsDue(buff))
                        {
                            count++;
                        }
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Gets the next buff that will be due for casting.
        /// </summary>
        public Buff NextBuff
        {
            // Returns the first profile buff, in profile order, that is missing, weaker than the
            // best castable spell, or under 300 s. Otherwise it returns the non-permanent buff
            // with the least time left, or Buff.None. It returns the profile's own buff, so
            // callers resolve the target again. Unlike IsDue, it does not consult lastForceRebuff.
            get
            {
                if (_activeProfile == null)
                {
                    return Buff.None;
                }
                Buff next = Buff.None;
                Buff actualBuff = Buff.None;
                int soonestRemaining = Int32.MaxValue;
                foreach (Buff buff in _activeProfile.Buffs)
                {
                    // Weapon buffs aimed at the character are redirected to the wielded item. If
                    // nothing is wielded, the target stays the character and the buff is skipped.
                    actualBuff = ActualBuff(buff);
                    if (actualBuff.Target == cf.Id && (
                        actualBuff.Spell == SpellName.BloodDrinker
                        || actualBuff.Spell == SpellName.SwiftKiller
                        || actualBuff.Spell == SpellName.SpiritDrinker
                        || actualBuff.Spell == SpellName.HermeticLink
                        || actualBuff.Spell == SpellName.HeartSeeker
                        || actualBuff.Spell == SpellName.Defender))
                    {
                        continue;
                    }
                    // Buffs with no castable spell at the shared success rate are never chosen.
                    if (Spells.GetBestSpell(actualBuff.Spell, buffsuccessRate) == -1)
                        continue;
                    if (!activeBuffs.ContainsKey(actualBuff))
                    {
                        return buff;
                    }
                    if (activeBuffs[actualBuff].Difficulty < fs.SpellTable.GetById(Spells.GetBestSpell(actualBuff.Spell, buffsuccessRate)).Difficulty)
                    {
                        return buff;
                    }
                    if (activeBuffs[actualBuff].Permanent)
                    {
                        continue;
                    }
                    // For example, a buff with 250 s left is returned at once; between 600 s and
                    // 900 s, the 600 s one is kept as next.
                    if (activeBuffs[actualBuff].TimeRemaining < 300)
                    {
                        return buff;
                    }
                    else if (activeBuffs[actualBuff].TimeRemaining < soonestRemaining)
                    {
                        next = buff;
                        soonestRemaining = activeBuffs[actualBuff].TimeRemaining;
                    }
                }
                return next;
            }
        }

        /// <summary>
        /// Gets the time until the next buff is due to be cast.
        /// </summary>
        public int TimeTillNextBuff
        {
            get
            {
                // Returns -1 when nothing is pending; otherwise the seconds until NextBuff is due.
                Buff filteredBuff = NextBuff;
                if (filteredBuff.Equals(Buff.None))
                {
                    return -1;
                }
                return TimeTillBuff(filteredBuff);
            }
        }

        /// <summary>
        /// Gets the time until a specified buff is due.
        /// </summary>
        /// <param name="buff">The <see cref="Buff"/> to check.</param>
        /// <returns>The time in seconds until the specified buff is due.</returns>
        public int TimeTillBuff(Buff buff)
        {
            // A buff is due 300 s before it expires. For example, 900 s left gives 600, while a
            // missing entry or under 300 s gives 0.
            Buff filteredBuff = ActualBuff(buff);
            if (!activeBuffs.ContainsKey(filteredBuff) || activeBuffs[ActualBuff(filteredBuff)].TimeRemaining < 300)
            {
                return 0;
            }
            return activeBuffs[ActualBuff(filteredBuff)].TimeRemaining - 300;
        }

        private void OnChangeEnchantments(object sender, ChangeEnchantmentsEventArgs e)
        {
            // Negative spell ids are ignored before any counting or lookup.
            if (e.Enchantment.SpellId < 0)
            {
                return;
            }

            SpellName changed = Spells.Get(e.Enchantment.SpellId);
            if (e.Type == 0) // Added
            {
                if (e.Enchantment.SpellId == 3810) // Asheron's stacking
                {
                    asheronCast++;
                }
                if (e.Enchantment.SpellId == 3811) // Blackmoor's stacking
                {
                    blackmoorCast++;
                }
            }
            else
            {
                if (e.Enchantment.SpellId == 3810) // Asheron's stacking
                {
                    asheronCast--;
                }
                if (e.Enchantment.SpellId == 3811) // Blackmoor's stacking
                {
                    blackmoorCast--;
                }
            }
            // Re-reads only the changed spell's family instead of rebuilding the whole table.
            RefreshActiveBuffs(changed);
        }

        private void OnSpellCastText(object source, SpellCastTextEventArgs e)
        {
            if (fs.SpellTable.GetById(e.SpellId).School.Name.Equals("Item Enchantment"))
            {
                Buff buff = new Buff(Spells.Get(e.SpellId), e.Target);
                if (activeBuffs.ContainsKey(buff))
                {
                    activeBuffs.Remove(buff);
                }
                activeBuffs.Add(buff, new ActiveBuff(Spells.Get(e.SpellId), e.SpellId, e.Target, cf.Age));
            }
        }

        /// <summary>
        /// Each second it uses any missing stacking gem, drops timed buffs with 300 s or less left
        /// so they read as missing, then lets Checkbuffs cast if something is due.
        /// </summary>
        private void OnTimer(object sender, EventArgs e)
        {
            if (useGems && !lsProtection && asheronCast == 0 && asheronGem != null)
            {
                Core.UseItem(asheronGem.Id);
            }
            if (useGems && !lsProtection && blackmoorCast == 0 && blackmoorGem != null)
            {
                Core.UseItem(blackmoorGem.Id);
            }
            List<Buff> dead = new List<Buff>();
            foreach (Buff buff in activeBuffs.Keys)
            {
                ActiveBuff a = activeBuffs[buff];
                // Permanent entries are never dropped here.
                if (!a.Permanent)
                {
                    if (activeBuffs[buff].TimeRemaining <= 300)
                    {
                        dead.Add(buff);
                    }
                }
            }
            foreach (Buff dBuff in dead)
            {
                activeBuffs.Remove(dBuff);
            }

            if (_activeProfile == null)
            {
                return;
            }
            Checkbuffs();
        }

        /// <summary>
        /// Gets or sets the active buff profile.
        /// </summary>
        public BuffProfile ActiveProfile
        {
            get { return _activeProfile; }
            // An unknown profile is added under its Name, then the option is set. _activeProfile
            // itself changes only through the option's Changed handler.
            set
            {
                if (!profiles.ContainsValue(value))
                {
                    profiles.Add(value.Name, value);
                }
                _activeProfileOpt.Value = value.Name;
                if (BuffProfileChanged != null)
                    BuffProfileChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets a named profile.
        /// </summary>
        public BuffProfile this[string name]
        {
            // Throws KeyNotFoundException for an unknown name.
            get { return profiles[name]; }
        }

        /// <summary>
        /// Gets a collection of configured profiles.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<BuffProfile> Profiles
        {
            // Returns a snapshot; later profile additions or renames are not reflected in it.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<BuffProfile>(new List<BuffProfile>(profiles.Values)); }
        }

        /// <summary>
        /// Initiates an immediate re-buff.
        /// </summary>
        /// <returns></returns>
        public bool ForceRebuff()
        {
            // Stamps the character age so IsDue treats everything cast earlier as due, and sets
            // forcedBuffing so Checkbuffs runs even with the enabled option off.
            lastForceRebuff = cf.Age;
            forcedBuffing = true;
            return true;
        }

        /// <summary>
        /// Attempts to stop the current rebuff.
        /// </summary>
        /// <returns></returns>
        public bool StopBuffing()
        {
            lastForceRebuff = 0;
            forcedBuffing = false;
            return true;
        }

        /// <summary>
        /// Pauses/unpauses buffing.
        /// </summary>
        /// <returns></returns>
        public bool TogglePaused()
        {
            // Checked by Checkbuffs and shown by the HUD buff icon.
            paused = !paused;
            return true;
        }

        /// <summary>
        /// Checks if any buffs are due.
        /// </summary>
        public void Checkbuffs()
        {
            // Guards run in this order: enabled or forced, not paused, caster present and idle,
            // and in magic combat mode. If the next buff is due and vitals need managing, one
            // vitals step runs and the cast waits for a later tick.
            if (!enabled && !forcedBuffing)
            {
                return;
            }
            if (paused)
            {
                return;
            }
            if (_spellCaster == null || _spellCaster.Busy)
            {
                return;
            }
            if (!Core.Hooks.CombatMode.Equals(CombatState.Magic))
            {
                return;
            }
            if (IsDue(NextBuff))
            {
                if (_vitalsMonitor.NeedsManaging)
                {
                    _vitalsMonitor.ManageOnce();
                    return;
                }
                CastBuff();
            }
            else
            {
                // A forced rebuff ends as soon as the next buff is no longer due.
                forcedBuffing = false;
            }
        }

        /// <summary>
        /// Casts the next buff in the cycle.
        /// </summary>
        /// <returns></returns>
        public bool CastBuff()
        {
            // Casts the best spell at the shared success rate on the resolved target. It returns
            // false when nothing is next, no spell is castable, or the caster is busy. Called from
            // the BuffOne hotkey, it skips Checkbuffs' other guards and casts NextBuff even if it
            // is not yet due.
            Buff filteredBuff = NextBuff;
            if (filteredBuff.Equals(Buff.None))
            {
                return false;
            }
            int spellId = Spells.GetBestSpell(filteredBuff.Spell, buffsuccessRate);
            if (spellId == -1)
            {
                return false;
            }
            if (_spellCaster == null || _spellCaster.Busy)
            {
                return false;
            }
            Core.CastSpell(spellId, ActualTarget(filteredBuff.Spell, filteredBuff.Target));
            
            return true;
        }

        /// <summary>
        /// For the character itself, weapon spells are checked against the wielded weapon. Bane
        /// spells need armor, clothing or the character; any spell not listed passes.
        /// </summary>
        private bool CanBuff(WorldObject obj, SpellName spell)
        {
            WorldObject temp = obj;
            if(obj.Id == cf.Id)
                temp = wf[_equipment.Weapon];
            switch (spell)
            {
                case SpellName.Impen:
                case SpellName.BladeBane:
                case SpellName.PierceBane:
                case SpellName.BludgeBane:
                case SpellName.FlameBane:
                case SpellName.FrostBane:
                case SpellName.AcidBane:
                case SpellName.LightningBane:
                    if (obj.ObjectClass != ObjectClass.Armor && obj.ObjectClass != ObjectClass.Clothing && obj.Id != cf.Id )
                        return false;
                    break;
                case SpellName.BloodDrinker:
                case SpellName.SwiftKiller:
                    if (temp.ObjectClass != ObjectClass.MeleeWeapon && temp.ObjectClass != ObjectClass.MissileWeapon)
                        return false;
                    break;
                case SpellName.HeartSeeker:
                    if (temp.ObjectClass != ObjectClass.MeleeWeapon)
                        return false;
                    break;
                case SpellName.Defender:
                    if (temp.ObjectClass != ObjectClass.MeleeWeapon && temp.ObjectClass != ObjectClass.MissileWeapon && temp.ObjectClass != ObjectClass.WandStaffOrb)
                        return false;
                    break;
                // The SpiritDrinker and HermeticLink checks need a caster whose elemental damage
                // or mana conversion value is present and nonzero.
                case SpellName.SpiritDrinker:
                    if (temp.ObjectClass != ObjectClass.WandStaffOrb)
                        return false;
                    if (!(temp.Exists(DoubleValueKey.ElementalDamageVersusMonsters)))
                        return false;
                    if (temp.Values(DoubleValueKey.ElementalDamageVersusMonsters) == 0)
                        return false;
                    break;
                case SpellName.HermeticLink:
                    if(temp.ObjectClass != ObjectClass.WandStaffOrb)
                        return false;
                    if (!(temp.Exists(DoubleValueKey.ManaCBonus)))
                        return false;
                    if (temp.Values(DoubleValueKey.ManaCBonus) == 0)
                        return false;
                    break;
            }
            return true;
        }

        /// <summary>
        /// For the six weapon spells aimed at the character, returns the first contained item whose
        /// equipped-slot mask has bit 0x1000000 set. Otherwise, or if no item matches, the target
        /// is returned unchanged.
        /// </summary>
        private int ActualTarget(SpellName spell, int target)
        {
            if (target == cf.Id)
            {
                switch (spell)
                {
                    case SpellName.BloodDrinker:
                    case SpellName.SwiftKiller:
                    case SpellName.SpiritDrinker:
                    case SpellName.HermeticLink:
                    case SpellName.HeartSeeker:
                    case SpellName.Defender:
                        foreach (WorldObject obj in wf.GetByContainer(cf.Id))
                        {
                            if ((obj.Values(LongValueKey.EquippedSlots) & 16777216) != 0)
                            {
                                return obj.Id;
                            }
                        }
                        return target;
                }
            }
            return target;
        }

        private Buff ActualBuff(Buff toFind)
        {
            return new Buff(toFind.Spell, ActualTarget(toFind.Spell, toFind.Target));
        }

        /// <summary>
        /// Gets the <see cref="ActiveBuff"/> for the specified buff.  This method
        /// accounts for things like Drain Health buffs only matching for a target's primary
        /// weapons.
        /// </summary>
        /// <param name="toFind"></param>
        public ActiveBuff GetBuff(Buff toFind)
        { 
            Buff actualBuff = new Buff(toFind.Spell, ActualTarget(toFind.Spell, toFind.Target));
            if (!activeBuffs.ContainsKey(actualBuff))
            {
                return ActiveBuff.None;
            }
            return activeBuffs[actualBuff];
        }

        /// <summary>
        /// Returns true if the specified buff should be cast immediately.
        /// </summary>
        /// <param name="toCheck"></param>
        /// <returns></returns>
        public bool IsDue(Buff toCheck)
        {
            // Needs an active profile, and only its own buffs can be due.
            if (!_activeProfile.Buffs.Contains(toCheck))
            {
                return false;
            }
            // Weapon buffs with no wielded weapon resolve to the character and are never due.
            if (ActualBuff(toCheck).Target == cf.Id)
            {
                if (toCheck.Spell == SpellName.BloodDrinker
                    || toCheck.Spell == SpellName.SwiftKiller
                    || toCheck.Spell == SpellName.SpiritDrinker
                    || toCheck.Spell == SpellName.HermeticLink
                    || toCheck.Spell == SpellName.HeartSeeker
                    || toCheck.Spell == SpellName.Defender)
                {
                    return false;
                }
            }
            if (Spells.GetBestSpell(toCheck.Spell, buffsuccessRate) == -1)
                return false;
            if (!activeBuffs.ContainsKey(ActualBuff(toCheck)))
            {
                return true;
            }
            if (activeBuffs[ActualBuff(toCheck)].Difficulty < fs.SpellTable.GetById(Spells.GetBestSpell(toCheck.Spell, buffsuccessRate)).Difficulty)
            {
                return true;
            }
            // Permanent buffs return before the forced-rebuff test, so a forced rebuff does not
            // recast them.
            if (activeBuffs[ActualBuff(toCheck)].Permanent)
            {
                return false;
            }
            if (activeBuffs[ActualBuff(toCheck)].WhenCast < lastForceRebuff)
            {
                return true;
            }
            if (activeBuffs[ActualBuff(toCheck)].TimeRemaining < 300)
            {
                return true;
            }
            return false;
        }
    }
}
