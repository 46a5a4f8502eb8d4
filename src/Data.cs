/*
 * Holds records of observed game data as string-keyed attribute maps. Each subclass constructor
 * adds a fixed set of keys and names a singular Category and a CategoryGroup. The base constructor
 * creates the map before any subclass body runs, so subclasses can add to it directly. Readers get
 * the values only through Attributes, which hands out a copy. Every value is stored as text.
 * Numbers go through ToString, so ints appear as signed decimals and doubles follow the current
 * culture's number format.
 */
using ACPlus.GUI;
using System.Collections.Generic;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Interop.Input;
using System.Web;
using System.ComponentModel;

namespace ACPlus
{
    /// <summary>
    /// Subclasses supply two fixed strings and fill attributes. The base class keeps no other state
    /// and adds no keys of its own.
    /// </summary>
    internal abstract class Data
    {
        internal abstract string Category
        {
            get;
        }

        internal abstract string CategoryGroup
        {
            get;
        }

        /// <summary>
        /// Filled only by subclass constructors. Dictionary.Add throws ArgumentException on a
        /// repeated key, so each constructor adds every key exactly once.
        /// </summary>
        protected Dictionary<string, string> attributes;

        internal Data()
        {
            // Base constructors run before derived constructor bodies, so the Add calls in every
            // subclass find this map already created.
            attributes = new Dictionary<string, string>();
        }

        internal Dictionary<string, string> Attributes
        {
            // Returns a new dictionary with the same entries. Adding, removing or replacing
            // entries in the returned map leaves the record's own map unchanged, and the string
            // values are immutable.
            get { return new Dictionary<string, string>(attributes); }
        }
    }

    internal class CreatureData : Data
    {
        internal CreatureData(string name, string species, int landblock, int count)
            : base()
        {
            // Dictionary<string, string> accepts null values, so a null name or species is stored
            // as a null entry rather than throwing. Only the keys must be non-null.
            attributes.Add("name", name);
            attributes.Add("species", species);
            // int.ToString gives a signed decimal string. A landblock value with the top bit set
            // is therefore written as a negative number, for example -1514930176 rather than an
            // unsigned figure.
            attributes.Add("landblock", landblock.ToString());
            attributes.Add("count", count.ToString());
        }

        internal override string Category
        {
            get { return "creature"; }
        }

        internal override string CategoryGroup
        {
            get { return "creatures"; }
        }
    }

    internal class TrophyData : Data
    {
        /// <summary>
        /// Trophy records reuse the name, landblock and count keys of creature records and add
        /// category and foundon.
        /// </summary>
        internal TrophyData(string name, string category, string foundon, int landblock, int count)
            : base()
        {
            attributes.Add("name", name);
            attributes.Add("category", category);
            attributes.Add("foundon", foundon);
            attributes.Add("landblock", landblock.ToString());
            attributes.Add("count", count.ToString());
        }

        internal override string Category
        {
            get { return "trophy"; }
        }

        internal override string CategoryGroup
        {
            get { return "trophies"; }
        }
    }

    internal class LootData : Data
    {
        /// <summary>
        /// Loot records carry their own id plus descriptive numbers. type is stored as given, so a
        /// null type becomes a null value.
        /// </summary>
        internal LootData(int id, string name, string foundon, int landblock, int value, int burden, int material, int workmanship, string type)
            : base()
        {
            attributes.Add("id", id.ToString());
            attributes.Add("name", name);
            attributes.Add("foundon", foundon);
            attributes.Add("landblock", landblock.ToString());
            attributes.Add("value", value.ToString());
            attributes.Add("burden", burden.ToString());
            attributes.Add("material", material.ToString());
            attributes.Add("workmanship", workmanship.ToString());
            attributes.Add("type", type);
        }

        /// <summary>
        /// Category and CategoryGroup are independent strings, not singular and plural of one word:
        /// here "item" pairs with "loot".
        /// </summary>
        internal override string Category
        {
            get { return "item"; }
        }

        internal override string CategoryGroup
        {
            get { return "loot"; }
        }
    }

    internal class MagicData : Data
    {
        internal MagicData(int id, int mana, int consumption, int difficulty, int skill, int skilllevel, int race, int rank, int spellcraft)
            : base()
        {
            attributes.Add("id", id.ToString());
            attributes.Add("mana", mana.ToString());
            attributes.Add("consumption", consumption.ToString());
            attributes.Add("difficulty", difficulty.ToString());
            attributes.Add("skill", skill.ToString());
            attributes.Add("skilllevel", skilllevel.ToString());
            attributes.Add("race", race.ToString());
            attributes.Add("rank", rank.ToString());
            attributes.Add("spellcraft", spellcraft.ToString());
        }

        internal override string Category
        {
            get { return "magic"; }
        }

        internal override string CategoryGroup
        {
            get { return "magics"; }
        }
    }

    internal class SpellData : Data
    {
        internal SpellData(int id, int spellID)
            : base()
        {
            attributes.Add("id", id.ToString());
            attributes.Add("spell", spellID.ToString());
        }

        internal override string Category
        {
            get { return "spell"; }
        }

        internal override string CategoryGroup
        {
            get { return "spells"; }
        }
    }

    internal class MeleeData : Data
    {
        /// <summary>
        /// The id key appears in every item-detail record (melee, missile, wand, armor, covenant,
        /// jewelry, magic, spell). It lets several records describe the same object.
        /// </summary>
        internal MeleeData(int id, int max, double variance, double attack, double melee, double missile, double magic, int speed, int damage, int skill, int wieldreq)
            : base()
        {
            attributes.Add("id", id.ToString());
            attributes.Add("max", max.ToString());
            // double.ToString uses the current culture, so 0.25 is stored as "0.25" or "0,25"
            // depending on the machine's regional settings. The same applies to every double field
            // below.
            attributes.Add("variance", variance.ToString());
            attributes.Add("attack", attack.ToString());
            attributes.Add("melee", melee.ToString());
            attributes.Add("missile", missile.ToString());
            attributes.Add("magic", magic.ToString());
            attributes.Add("speed", speed.ToString());
            attributes.Add("damage", damage.ToString());
            attributes.Add("skill", skill.ToString());
            attributes.Add("wieldreq", wieldreq.ToString());
        }

        /// <summary>
        /// Weapon and gear detail records use a group name ending in "data" rather than a plural of
        /// the category.
        /// </summary>
        internal override string Category
        {
            get { return "meleeweapon"; }
        }

        internal override string CategoryGroup
        {
            get { return "meleedata"; }
        }
    }

    internal class MissileData : Data
    {
        internal MissileData(int id, int modifier, double melee, double missile, double magic, int speed, int skill, int wieldreq, int damage, int bonus)
            : base()
        {
            attributes.Add("id", id.ToString());
            attributes.Add("modifier", modifier.ToString());
            attributes.Add("melee", melee.ToString());
            attributes.Add("missile", missile.ToString());
            attributes.Add("magic", magic.ToString());
            attributes.Add("speed", speed.ToString());
            attributes.Add("skill", skill.ToString());
            attributes.Add("wieldreq", wieldreq.ToString());
            attributes.Add("damage", damage.ToString());
            attributes.Add("bonus", bonus.ToString());
        }

        internal override string Category
        {
            get { return "missileweapon"; }
        }

        internal override string CategoryGroup
        {
            get { return "missiledata"; }
        }
    }

    internal class WandData : Data
    {
        internal WandData(int id, int damage, int bonus, int manac, double melee, double missile, double magic, int wieldreq)
            : base()
        {
            attributes.Add("id", id.ToString());
            attributes.Add("damage", damage.ToString());
            attributes.Add("bonus", bonus.ToString());
            attributes.Add("manac", manac.ToString());
            attributes.Add("melee", melee.ToString());
            attributes.Add("missile", missile.ToString());
            attributes.Add("magic", magic.ToString());
            attributes.Add("wieldreq", wieldreq.ToString());
        }

        internal override string Category
        {
            get { return "wand"; }
        }

        internal override string CategoryGroup
        {
            get { return "wanddata"; }
        }
    }

    internal class ArmorData : Data
    {
        /// <summary>
        /// Armor records keep al and coverage as integers and the seven damage-type values as
        /// culture-formatted doubles.
        /// </summary>
        internal ArmorData(int id, int al, double slash, double pierce, double bludge, double fire, double cold, double acid, double lightning, int coverage)
            : base()
        {
            attributes.Add("id", id.ToString());
            attributes.Add("al", al.ToString());
            attributes.Add("slash", slash.ToString());
            attributes.Add("pierce", pierce.ToString());
            attributes.Add("bludge", bludge.ToString());
            attributes.Add("fire", fire.ToString());
            attributes.Add("cold", cold.ToString());
            attributes.Add("acid", acid.ToString());
            attributes.Add("lightning", lightning.ToString());
            attributes.Add("coverage", coverage.ToString());
        }

        internal override string Category
        {
            get { return "armor"; }
        }

        internal override string CategoryGroup
        {
            get { return "armordata"; }
        }
    }

    internal class CovenantData : Data
    {
        internal CovenantData(int id, int skill, int wieldreq)
            : base()
        {
            attributes.Add("id", id.ToString());
            attributes.Add("skill", skill.ToString());
            // The wieldreq argument is stored under the key "req" here. The melee, missile and
            // wand records store the same kind of argument under "wieldreq".
            attributes.Add("req", wieldreq.ToString());
        }

        internal override string Category
        {
            get { return "covenant"; }
        }

        internal override string CategoryGroup
        {
            get { return "covenantdata"; }
        }
    }

    internal class JewelryData : Data
    {
        /// <summary>
        /// The smallest detail record: only the id and coverage keys.
        /// </summary>
        internal JewelryData(int id, int coverage)
            : base()
        {
            attributes.Add("id", id.ToString());
            attributes.Add("coverage", coverage.ToString());
        }

        internal override string Category
        {
            get { return "jewelry"; }
        }

        internal override string CategoryGroup
        {
            get { return "jewelrydata"; }
        }
    }
}
