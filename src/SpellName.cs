/*
 * Names the spell families the plugin tracks, each with a fixed number from 0 to 114.
 */
namespace ACPlus
{
    /// <summary>
    /// Every member has an explicit value, contiguous from 0; ActiveBuff stores one per buff, taken
    /// from Spells.Get for the spell id, and None (114) marks an empty buff.
    /// </summary>
    public enum SpellName
    {
        // Vitals Bonuses
        StamToMana = 0, RevitalizeSelf = 1, StamToHealth = 2,
        /// <summary>
        /// Values 0 to 5 make up the vitals group; this row holds the variants cast on another
        /// target.
        /// </summary>
        HealSelf = 3, HealOther = 4, RevitOther = 5,

        // Attributes
        Strength = 6, Endurance = 7, Coord = 8, Quickness = 9, Focus = 10, Willpower = 11,

        // Weapon Skills
        Axe = 12, Bow = 13, Crossbow = 14, Dagger = 15, Mace = 16, MeleeDef = 17, 
        /// <summary>
        /// Because each value is written out, reordering members renumbers nothing; a new member
        /// needs an unused number.
        /// </summary>
        MissileDef = 18, Spear = 19, Staff = 20, Sword = 21, Thrown = 22, Unarmed = 23, TwoHanded = 24,

        // Magic Skills
        Arcane = 25, MagicDef = 26, ManaConversion = 27,

        // Trade Skills
        ItemTink = 28, AssessPerson = 29, Deception = 30, Healing = 31, Jump = 32, Lockpick = 33,
        /// <summary>
        /// Trade and magic skills together span 28 to 49.
        /// </summary>
        Run = 34, AssessCreature = 35, WeaponTink = 36, ArmorTink = 37, MagicTink = 38, CreatureEnchant = 39,
        ItemEnchant = 40, LifeMagic = 41, WarMagic = 42, Leadership = 43, Loyalty = 44, Fletching = 45,
        Alchemy = 46, Cooking = 47, Salvaging = 48, GearCrafting = 49,

        // Armor Bonuses
        Armor = 50, BladePro = 51, PiercePro = 52, BludgePro = 53, FirePro = 54, ColdPro = 55, AcidPro = 56,
        LightningPro = 57, 

        // Vitals Rejuv
        Regeneration = 58, Rejuvenation = 59, ManaRenewal = 60,

        // Combat Buffs
        Impen = 61, BladeBane = 62, PierceBane = 63, BludgeBane = 64, FlameBane = 65, FrostBane = 66, AcidBane = 67,
        LightningBane = 68, BloodDrinker = 69, HeartSeeker = 70, Defender = 71, SwiftKiller = 72, SpiritDrinker = 73,
        /// <summary>
        /// Combat buffs end at 74; each elemental group that follows takes five consecutive
        /// numbers.
        /// </summary>
        HermeticLink = 74,

        // Blade Spells
        BladeBolt = 75, BladeArc = 76, BladeVuln = 77, BladeRing = 78, BladeStreak = 79,

        // Pierce Spells
        PierceBolt = 80, PierceArc = 81, PierceVuln = 82, PierceRing = 83, PierceStreak = 84,

        // Blunt Spells
        BludgeBolt = 85, BludgeArc = 86, BludgeVuln = 87, BludgeRing = 88, BludgeStreak = 89,

        // Fire Spells
        FlameBolt = 90, FlameArc = 91, FlameVuln = 92, FlameRing = 93, FlameStreak = 94,

        // Cold Spells
        FrostBolt = 95, FrostArc = 96, FrostVuln = 97, FrostRing = 98, FrostStreak = 99,

        // Acid Spells
        AcidBolt = 100, AcidArc = 101, AcidVuln = 102, AcidRing = 103, AcidStreak = 104,

        // Lightning Spells
        LightningBolt = 105, LightningArc = 106, LightningVuln = 107, LightningRing = 108, LightningStreak = 109,

        // Imperils
        Imperil = 110, DrainHealth = 111, DrainStamina = 112, DrainMana = 113,

        // Special
        None = 114
    }
}
