/*
 * Builds an editor window for one BuffProfile, showing each buff it can hold as a row with an
 * icon, a name and a checkbox, spread over four tabs. Attribute, protection and fixed item rows
 * target the logged-in character. Skill rows follow the player's own skills, grouped by training
 * level. Each item kept in the profile gets its own section of item buffs, keyed by the item's id.
 * The name box and the profile's NameChanged event keep the profile name, the text box and the
 * window title in step. The Items tab button takes the game's current selection, records it in the
 * profile and then builds its rows.
 */
using System;
using System.Drawing;

using Decal.Adapter.Wrappers;
using Decal.Adapter;

using ACPlus.GUI;

namespace ACPlus
{
    class EditProfileWindow : Window
    {
        /// <summary>
        /// Profile being edited: it supplies the option each checkbox is built with, and it
        /// receives the ids of added items.
        /// </summary>
        BuffProfile _profile;
        /// <summary>
        /// Player wrapper from the plugin registry, used to list skills by training level and to
        /// check who holds an item being added.
        /// </summary>
        Player _player;
                
        /// <summary>
        /// One list per tab; the item list holds both the fixed character rows and one section per
        /// item in the profile.
        /// </summary>
        ListBox _lstAttr,
            _lstSkills,
            _lstProts,
            _lstItems;
        TextBox _txtProfileName;
        
        /// <summary>
        /// World filter used to look up object ids; a null result is treated as an object that
        /// isn't currently known, and no rows are built for it.
        /// </summary>
        WorldFilter _wf = CoreManager.Current.WorldFilter;

        /// <summary>
        /// The window name is given by BuffOptions for the profile's row. A rename changes only the
        /// title.
        /// </summary>
        internal EditProfileWindow(BuffProfile profile, string name)
            : base(name, new Rectangle(100, 100, 300, 300))
        {
            // The "Player" entry must be a Player: the as cast gives null otherwise, and the
            // Skills loops below depend on it.
            _player = PluginCore.Current["Player"] as Player;
            _profile = profile;
            // Keeps the title in step when the profile is renamed from anywhere, including through
            // the text box below.
            _profile.NameChanged += new EventHandler(_profile_NameChanged);

            Title = "Edit '" + profile.Name + "' profile";

            _txtProfileName = Add<TextBox>(new TextBox("txtProfile", 6, 4, -6, 23, "Arial", 16, Color.White, profile.Name));
            Tabs tabs = Add<Tabs>(new Tabs("tabs", 0, 27, 0, 0, "Attributes", "Skills", "Protections", "Items"));
            _lstAttr = tabs["Attributes"].Add<ListBox>(new ListBox("lstAttributes", 0, 0, 0, 0));
            _lstSkills = tabs["Skills"].Add<ListBox>(new ListBox("lstSkills", 0, 0, 0, 0));
            _lstProts = tabs["Protections"].Add<ListBox>(new ListBox("lstProtections", 0, 0, 0, 0));
            _lstItems = tabs["Items"].Add<ListBox>(new ListBox("lstItems", 0, 0, 0, -24));
            Button btnAdd = tabs["Items"].Add<Button>(new Button("btnAdd", 4, -22, -4, -2, "Arial", "Add Item"));

            btnAdd.Clicked += new EventHandler(btnAdd_Clicked);

            // Attribute and vital rows use the three-argument AddBuff, so they target the
            // character and read their options by spell alone.
            AddBuff(_lstAttr, SpellName.Strength, "Strength");
            AddBuff(_lstAttr, SpellName.Endurance, "Endurance");
            AddBuff(_lstAttr, SpellName.Coord, "Coordination");
            AddBuff(_lstAttr, SpellName.Quickness, "Quickness");
            AddBuff(_lstAttr, SpellName.Focus, "Focus");
            AddBuff(_lstAttr, SpellName.Willpower, "Willpower");
            AddBuff(_lstAttr, SpellName.Regeneration, "Regeneration");
            AddBuff(_lstAttr, SpellName.Rejuvenation, "Rejuvenation");
            AddBuff(_lstAttr, SpellName.ManaRenewal, "Mana Renewal");

            // Skill rows are grouped under one header per training level; Spells.Get maps each
            // skill to the spell its row controls, and the label shows the skill's own name.
            _lstSkills.Add<Header>(new Header("Specialized skills", 0x0F90));
            foreach (SkillInfoWrapper skill in _player.Skills(TrainingType.Specialized))
            {
                AddBuff(_lstSkills, Spells.Get(skill), skill.Name);
            }
            _lstSkills.Add<Header>(new Header("Trained skills", 0x0F86));
            foreach (SkillInfoWrapper skill in _player.Skills(TrainingType.Trained))
            {
                AddBuff(_lstSkills, Spells.Get(skill), skill.Name);
            }

            _lstSkills.Add<Header>(new Header("Untrained skills", 0x0F98));
            foreach (SkillInfoWrapper skill in _player.Skills(TrainingType.Untrained))
            {
                AddBuff(_lstSkills, Spells.Get(skill), skill.Name);
            }

            _lstSkills.Add<Header>(new Header("Unusable skills", 0x0F89));
            foreach (SkillInfoWrapper skill in _player.Skills(TrainingType.Unusable))
            {
                AddBuff(_lstSkills, Spells.Get(skill), skill.Name);
            }

            // Two more skills are listed by fixed spell name after the player's own groups.
            _lstSkills.Add<Header>(new Header("New skills", 0x0F90));
            AddBuff(_lstSkills, SpellName.TwoHanded, "Two Handed Combat");
            AddBuff(_lstSkills, SpellName.GearCrafting, "Gearcraft");

            AddBuff(_lstProts, SpellName.Armor, "Armor");
            AddBuff(_lstProts, SpellName.BladePro, "Blade Protection");
            AddBuff(_lstProts, SpellName.PiercePro, "Piercing Protection");
            AddBuff(_lstProts, SpellName.BludgePro, "Bludgeoning Protection");
            AddBuff(_lstProts, SpellName.FirePro, "Fire Protection");
            AddBuff(_lstProts, SpellName.ColdPro, "Cold Protection");
            AddBuff(_lstProts, SpellName.AcidPro, "Acid Protection");
            AddBuff(_lstProts, SpellName.LightningPro, "Lightning Protection");

            // These Self and wand sections target the character, so their checkboxes read options
            // by spell alone, unlike the per-item sections built from profile.Items.
            _lstItems.Add<Header>(new Header("Self", 0x0F89));
            AddBuff(_lstItems, SpellName.Impen, "Impenetrability");
            AddBuff(_lstItems, SpellName.BladeBane, "Blade Bane");
            AddBuff(_lstItems, SpellName.PierceBane, "Piercing Bane");
            AddBuff(_lstItems, SpellName.BludgeBane, "Bludgeoning Bane");
            AddBuff(_lstItems, SpellName.FlameBane, "Flame Bane");
            AddBuff(_lstItems, SpellName.FrostBane, "Frost Bane");
            AddBuff(_lstItems, SpellName.AcidBane, "Acid Bane");
            AddBuff(_lstItems, SpellName.LightningBane, "Lightning Bane");

            _lstItems.Add<Header>(new Header("Wielded Wand/Staff/Orb", 0x0F89));
            AddBuff(_lstItems, SpellName.SpiritDrinker, "Spirit Drinker");
            AddBuff(_lstItems, SpellName.HermeticLink, "Hermetic Link");
            AddBuff(_lstItems, SpellName.Defender, "Defender");

            // A second NameChanged handler also copies the name back into the text box, so a
            // rename made outside this window shows in the editor.
            profile.NameChanged += new EventHandler(profile_NameChanged);
            _txtProfileName.TextChanged += new EventHandler(_txtProfileName_TextChanged);

            // A saved item id gets a section only if the world filter knows it at this moment;
            // unknown ids stay in the profile but get no rows.
            foreach (int id in profile.Items)
            {
                if (_wf[id] != null)
                {
                    AddItem(_wf[id]);
                }
            }
        }

        /// <summary>
        /// Rebuilds the title from the profile's current name.
        /// </summary>
        void _profile_NameChanged(object sender, EventArgs e)
        {
            Title = "Edit '" + _profile.Name + "' profile";
        }

        /// <summary>
        /// Adds the current selection to the profile. The object is accepted only if it sits
        /// directly in the player's inventory or inside a container the player holds directly: an
        /// item in a pack carried by the player passes, while an item on the ground or nested one
        /// level deeper does not. Items already in the profile are ignored, so no duplicate section
        /// is built.
        /// </summary>
        private void btnAdd_Clicked(object sender, EventArgs e)
        {
            WorldObject item = _wf[Core.Hooks.CurrentSelection];

            if (item == null)
            {
                return;
            }

            if (item.Container != _player.Id &&
                (_wf[item.Container] == null || _wf[item.Container].Container != _player.Id))
            {
                return;
            }
            
            if (_profile.IsItemInProfile(item.Id))
            {
                return;
            }


            // Recording the id in the profile is what lets the constructor rebuild this item's
            // section the next time a window opens for this profile.
            _profile.AddItem(item.Id);
            
            AddItem(item);
        }

        /// <summary>
        /// Adds a header with the item's name, then the buff rows that suit its ObjectClass, each
        /// targeting the item's id; objects of any other class get only the header.
        /// </summary>
        private void AddItem(WorldObject toAdd)
        {
            _lstItems.Add<Header>(new Header(toAdd.Name, 0x0F89));

            switch (toAdd.ObjectClass)
            {                
                case ObjectClass.Armor:
                    {
                        AddBuff(_lstItems, SpellName.Impen, "Impenetrability", toAdd.Id);
                        AddBuff(_lstItems, SpellName.BladeBane, "Blade Bane", toAdd.Id);
                        AddBuff(_lstItems, SpellName.PierceBane, "Piercing Bane", toAdd.Id);
                        AddBuff(_lstItems, SpellName.BludgeBane, "Bludgeoning Bane", toAdd.Id);
                        AddBuff(_lstItems, SpellName.FlameBane, "Flame Bane", toAdd.Id);
                        AddBuff(_lstItems, SpellName.FrostBane, "Frost Bane", toAdd.Id);
                        AddBuff(_lstItems, SpellName.AcidBane, "Acid Bane", toAdd.Id);
                        AddBuff(_lstItems, SpellName.LightningBane, "Lightning Bane", toAdd.Id);
                    }
                    break;
                case ObjectClass.WandStaffOrb:
                    {
                        AddBuff(_lstItems, SpellName.SpiritDrinker, "Spirit Drinker", toAdd.Id);
                        AddBuff(_lstItems, SpellName.HermeticLink, "Hermetic Link", toAdd.Id);
                        AddBuff(_lstItems, SpellName.Defender, "Defender", toAdd.Id);
                    }
                    break;
                // Melee weapons get Heart Seeker in addition to the three buffs that missile
                // weapons get.
                case ObjectClass.MeleeWeapon:
                    {
                        AddBuff(_lstItems, SpellName.BloodDrinker, "Blood Drinker", toAdd.Id);
                        AddBuff(_lstItems, SpellName.HeartSeeker, "Heart Seeker", toAdd.Id);
                        AddBuff(_lstItems, SpellName.SwiftKiller, "Swift Killer", toAdd.Id);
                        AddBuff(_lstItems, SpellName.Defender, "Defender", toAdd.Id);
                    }
                    break;
                case ObjectClass.MissileWeapon:
                    {
                        AddBuff(_lstItems, SpellName.BloodDrinker, "Blood Drinker", toAdd.Id);
                        AddBuff(_lstItems, SpellName.SwiftKiller, "Swift Killer", toAdd.Id);
                        AddBuff(_lstItems, SpellName.Defender, "Defender", toAdd.Id);
                    }
                    break;
            }
        }

        /// <summary>
        /// Pushes each edit of the box into the profile. A DuplicateNameException is swallowed and
        /// nothing here resets the box, so it keeps showing the typed text.
        /// </summary>
        void _txtProfileName_TextChanged(object sender, EventArgs e)
        {
            try
            {
                _profile.Name = _txtProfileName.Text;
            }
            catch (DuplicateNameException)
            {
                // Ignore
            }
        }

        void profile_NameChanged(object sender, EventArgs e)
        {
            _txtProfileName.Text = _profile.Name;
            Title = "Edit '" + _profile.Name + "' profile";
        }

        /// <summary>
        /// Character overload: passes the logged-in character's id, which the four-argument form
        /// recognises and then reads the option by spell alone.
        /// </summary>
        void AddBuff(ListBox listBox, SpellName buff, string name)
        {
            AddBuff(listBox, buff, name, CoreManager.Current.CharacterFilter.Id);
        }

        /// <summary>
        /// Builds one row: a container holding an icon, a label and a checkbox. The container name
        /// joins the label and the target, for example "conDefender_" plus an item id, so the same
        /// spell can appear for the character and for several items without names colliding.
        /// </summary>
        void AddBuff(ListBox listBox, SpellName buff, string name, int target)
        {
            Container con = listBox.Add<Container>(new Container("con" + name + "_" + target, 0, 0, 0, 17));

            // Only the low 16 bits of the spell's icon value are passed to the picture.
            con.Add<Picture>(new Picture("picIcon", 0, 0, 17, 0, Spells.Icon(buff) & 0xFFFF, new Rectangle(0, 0, 32, 32)));
            con.Add<Label>(new Label("lblName", 17, 0, -17, 0, "Arial", 16, Color.White, name));

            // Rows for the character read the per-spell option; any other target reads the option
            // stored for that item id and spell.
            if (target == CoreManager.Current.CharacterFilter.Id)
            {
                con.Add<CheckBox>(new CheckBox("chkEnabled", -17, 0, 0, 0, "Arial", 16, Color.White, "", _profile.GetOption(buff)));
            }
            else
            {
                con.Add<CheckBox>(new CheckBox("chkEnabled", -17, 0, 0, 0, "Arial", 16, Color.White, "", (_profile.GetOption(target, buff))));
            }
        }
    }
}
