/*
 * Lookup tables and helpers keyed by the SpellName enum. Each enum value's integer indexes a row
 * of spell IDs in spells, and the first ID of a row stands for the whole row when its family,
 * name, school or icon is read from Decal's spell table. GetBestSpell scans a row from its end and
 * returns the first spell the character knows, can pay mana for and would cast at the requested
 * success percentage. The Get overloads go the other way, from a spell ID, an enum name or a skill
 * to a SpellName.
 */
using System;
using System.Collections.Generic;
using Decal.Filters;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    internal static class Spells
    {
        /// <summary>
        /// Both are captured once, when the class is first used, and every later call reuses these
        /// same table and filter references.
        /// </summary>
        private static SpellTable st = ((Decal.Filters.FileService)CoreManager.Current.FileService).SpellTable;
        private static CharacterFilter cf = CoreManager.Current.CharacterFilter;

        #region Spell IDs
        /// <summary>
        /// Rows are indexed by (int)SpellName, so their order must match the enum's values one for
        /// one; adding, removing or reordering a row shifts every later lookup. Rows differ in
        /// length, a few hold a single ID, and the last row is empty. Methods that read element 0
        /// would throw on an empty row.
        /// </summary>
        private static int[][] spells = new int[][]{
            new int[] { 1676, 1677, 1678, 1679, 1680, 1681,
                2345 },
            new int[] { 1177, 1178, 1179, 1180, 1181, 1182,
                2083, 4321 },
            new int[] {1664, 1665, 1666, 1667, 1668,
                1669, 2343, 4658 },
            new int[] { 6, 1157, 1158, 1159, 1160, 1161, 2073,
                4311},
            new int[] { 5, 1162, 1163, 1164, 1165, 1166, 2072,
                4310 },
            new int[] { 1183, 1184, 1185, 1186, 1187, 1188,
                2082, 4320 },
            new int[] { 2, 1328, 1329, 1330, 1331, 1332, 2087,
                4325 },
            new int[] { 1349, 1350, 1351, 1352, 1353, 1354, 2061,
                4299 },
            new int[] { 1373, 1374, 1375, 1376, 1377, 1378, 2059,
                4297 },
            new int[] { 1397, 1398, 1399, 1400, 1401, 1402, 2081,
                4319 },
            new int[] { 1421, 1422, 1423, 1424, 1425, 1426, 2067,
                4305 },
            new int[] { 1445, 1446, 1447, 1448, 1449, 1450, 2091,
                4329 },
            new int[] { 298, 299, 300, 301, 302, 303, 2203,
                4518 },
            new int[] { 467, 468, 469, 470, 471, 472, 2207,
                4522 },
            new int[] { 491, 492, 493, 494, 495, 496, 2219,
                4534 },
            new int[] { 322, 323, 324, 325, 326, 327, 2223,
                4538 },
            new int[] { 346, 347, 348, 349, 350, 351, 2275,
                4590 },
            new int[] { 18, 245, 246, 247, 248, 249, 2245,
                4560 },
            new int[] { 256, 257, 258, 259, 260, 261, 2243,
                4558 },
            new int[] { 370, 371, 372, 373, 374, 375, 2299,
                4614 },
            new int[] { 394, 395, 396, 397, 398, 399, 2305,
                4620 },
            new int[] { 418, 419, 420, 421, 422, 423, 2309,
                4624 },
            new int[] { 539, 540, 541, 542, 543, 544,
                2313, 4628 },
            new int[] { 443, 444, 445, 446, 447, 448, 2316,
                4631 },
            new int[] { 5099, 5100, 5101, 5102, 5103, 5104, 5105},
            new int[] { 678, 679, 680, 681, 682, 683, 2195, 4510 },
            new int[] { 274, 275, 276, 277, 278, 279, 2281, 4596 },
            new int[] { 653, 654, 655, 656, 657, 658, 2287, 4602 },
            new int[] { 726, 727, 728, 729, 730, 731, 2251, 4566 },
            new int[] { 824, 825, 826, 827, 828, 829, 2293, 4608 },
            new int[] { 850, 851, 852, 853, 854, 855, 2227, 4542 },
            new int[] { 874, 875, 876, 877, 878, 879, 2241, 4556 },
            new int[] { 970, 971, 972, 973, 974, 975, 2257, 4572 },
            new int[] { 922, 923, 924, 925, 926, 927, 2271, 4586 },
            new int[] { 982, 983, 984, 985, 986, 987, 2301, 4616 },
            new int[] { 798, 799, 800, 801, 802, 803, 2289, 4604 },
            new int[] { 774, 775, 776, 777, 778, 779, 2325, 4640 },
            new int[] { 702, 703, 704, 705, 706, 707, 2197, 4512 },
            new int[] { 750, 751, 752, 753, 754, 755, 2277, 4592 },
            new int[] { 557, 558, 559, 560, 561, 562, 2215, 4530 },
            new int[] { 581, 582, 583, 584, 585, 586, 2249, 4564 },
            new int[] { 605, 606, 607, 608, 609, 610, 2267, 4582 },
            new int[] { 629, 630, 631, 632, 633, 634, 2323, 4638 },
            new int[] { 898, 899, 900, 901, 902, 903, 2263, 4578 },
            new int[] { 946, 947, 948, 949, 950, 951, 2233, 4548 },
            new int[] { 1739, 1740, 1741, 1742, 1743, 1744, 2237,
                4552 },
            new int[] { 1763, 1764, 1765, 1766, 1767, 1768, 2191,
                4506 },
            new int[] { 1715, 1716, 1717, 1718, 1719, 1720, 2211,
                4526 },
            new int[] { 3499, 3513, 3500, 3514, 3501, 3515, 3502,
                3516, 3503, 3517, 3504, 3518, 3505, 3519, 4499, 4501},
            new int[] { 5061, 5062, 5063, 5064, 5065, 5066, 5067, 5068 },
            new int[] { 24, 1308, 1309, 1310, 1311, 1312, 2053,
                4291 },
            new int[] { 1109, 1110, 1111, 1112, 1113, 1114, 2151,
                4462 },
            new int[] { 1133, 1134, 1135, 1136, 1137, 1138, 2161,
                4472 },
            new int[] { 1018, 1019, 1020, 1021, 1022, 1023, 2153,
                4464 },
            new int[] { 20, 1090, 1091, 1092, 1093, 1094, 2157, 4468 },
            new int[] { 1030, 1031, 1032, 1033, 1034, 1035, 2155,
                4466 },
            new int[] { 515, 516, 517, 518, 519, 520, 2149, 4460 },
            new int[] { 1066, 1067, 1068, 1069, 1070, 1071, 2159,
                4470 },
            new int[] { 165, 166, 167, 168, 169, 170, 2185, 4496 },
            new int[] { 54, 189, 190, 191, 192, 193, 2187, 4498 },
            new int[] { 212, 213, 214, 215, 216, 217, 2183, 4494 },
            new int[] { 51, 1482, 1483, 1484, 1485, 1486, 2108,
                4407 },
            new int[] { 37, 1558, 1559, 1560, 1561, 1562, 2094,
                4393 },
            new int[] { 1569, 1570, 1571, 1572, 1573, 1574, 2113,
                4412 },
            new int[] { 1511, 1512, 1513, 1514, 1515, 1516, 2098,
                4397 },
            new int[] { 1547, 1548, 1549, 1550, 1551, 1552, 2102,
                4401 },
            new int[] { 1523, 1524, 1525, 1526, 1527, 1528, 2104,
                4403 },
            new int[] { 1493, 1494, 1495, 1496, 1497, 1498, 2092,
                4391 },
            new int[] { 1535, 1536, 1537, 1538, 1539, 1540, 2110,
                4409 },
            new int[] { 35, 1612, 1613, 1614, 1615, 1616, 2096, 4395 },
            new int[] { 1587, 1588, 1589, 1590, 1591, 1592, 2106,
                4405 },
            new int[] { 1599, 1601, 1602, 1603, 1604, 1605, 2101,
                4400 },
            new int[] { 49, 1623, 1624, 1625, 1626, 1627, 2116,
                4417 },
            new int[] { 3253, 3254, 3255, 3256, 3257, 3258, 3259, 4414 },
            new int[] {1475, 1476, 1477, 1478,
                1479, 1480, 2117, 4418 },
            new int[] { 92, 93, 94, 95, 96, 97, 2146, 4457 },
            new int[] { 2753, 2754, 2755, 2756, 2757, 2758, 2759,
                4422 },
            new int[] { 1127, 1128, 1129, 1130, 1131, 1132, 2164,
                4475 },
            new int[] { 1784 },
            new int[] { 1826, 1827, 1828, 1829, 1830, 1831, 2147,
                4458 },
            new int[] { 86, 87, 88, 89, 90, 91, 2132, 4443 },
            new int[] { 2718, 2719, 2720, 2721, 2722, 2723, 2724,
                4424 },
            new int[] { 1151, 1152, 1153, 1154, 1155, 1156, 2174,
                4485 },
            new int[] { 1786 },
            new int[] { 1802, 1803, 1804, 1805, 1806,
                1807, 2133, 4444 },
            new int[] { 64, 65, 66, 67, 68, 69, 2144, 4455 },
            new int[] { 2746, 2747, 2748, 2749, 2750, 2751,
                2752, 4427 },
            new int[] { 1048, 1049, 1050, 1051, 1052, 1053, 2166,
                4477 },
            new int[] { 1789 },
            new int[] { 1820, 1821, 1822, 1823, 1824, 1825,
                2145, 4456 },
            new int[] { 27, 81, 82, 83, 84, 85, 2128, 4439 },
            new int[] { 2739, 2740, 2741, 2742, 2743, 2744, 2745,
                4423 },
            new int[] { 21, 1104, 1105, 1106, 1107, 1108, 2170,
                4481 },
            new int[] { 1785 },
            new int[] { 1796, 1797, 1798, 1799, 1800, 1801,
                2129, 4440 },
            new int[] { 28, 70, 71, 72, 73, 74, 2136, 4447 },
            new int[] { 2725, 2726, 2727, 2728, 2729, 2730, 2731,
                4425 },
            new int[] { 1060, 1061, 1062, 1063, 1064, 1065, 2168,
                4479 },
            new int[] { 1787 },
            new int[] { 1808, 1809, 1810, 1811, 1812,
                1813, 2137, 4448 },
            new int[] { 58, 59, 60, 61, 62, 63, 2122, 4433 },
            new int[] { 2711, 2712, 2713, 2714, 2715, 2716, 2717,
                4421 },
            new int[] { 521, 522, 523, 524, 525, 526,
                2162, 4473 },
            new int[] { 1783 },
            new int[] { 1790, 1791, 1792, 1793, 1794, 1795,
                2121, 4432 },
            new int[] { 75, 76, 77, 78, 79, 80, 2140, 4451 },
            new int[] { 2732, 2733, 2734, 2735, 2736, 2737, 2738,
                4426 },
            new int[] { 1084, 1085, 1086, 1087, 1088, 1089, 2172,
                4483 },
            new int[] { 1788 },
            new int[] { 1814, 1815, 1816, 1817, 1818, 1819,
                2141, 4452 },
            new int[] { 25, 1323, 1324, 1325, 1326, 1327, 2075, 4313 },
            new int[] { 1237, 1238, 1239, 1240, 1241, 1242, 2328, 4643 },
            new int[] { 1249, 1250, 1251, 1252, 1253, 1254, 2330, 4645 },
            new int[] { 1260, 1261, 1262, 1263, 1264, 1265, 2329, 4644 },
            new int[] { },
                                       };
        #endregion Spell IDs

        #region Sorted Arrays
        /// <summary>
        /// The arrays in this region only group SpellName values for callers; nothing in this class
        /// reads them except skillBuffs.
        /// </summary>
        internal static SpellName[] preBuffs = new SpellName[] {
            SpellName.CreatureEnchant, SpellName.Focus, SpellName.Willpower, SpellName.ManaConversion,
            SpellName.LifeMagic, SpellName.ItemEnchant};

        internal static SpellName[] attributeBuffs = new SpellName[] {
           SpellName.Strength, SpellName.Endurance, SpellName.Coord, SpellName.Quickness,
            SpellName.Focus, SpellName.Willpower, SpellName.Regeneration, SpellName.Rejuvenation,
            SpellName.ManaRenewal };

        internal static SpellName[] skillBuffs = new SpellName[]{SpellName.Alchemy, SpellName.Arcane,
			SpellName.ArmorTink, SpellName.AssessCreature, SpellName.AssessPerson, SpellName.Axe,
			SpellName.Bow, SpellName.Cooking, SpellName.CreatureEnchant, SpellName.Crossbow,
			SpellName.Dagger, SpellName.Deception, SpellName.Fletching, SpellName.GearCrafting,
			SpellName.Healing, SpellName.ItemEnchant, SpellName.ItemTink, SpellName.Jump,
			SpellName.Leadership, SpellName.LifeMagic, SpellName.Lockpick, SpellName.Loyalty,
			SpellName.Mace, SpellName.MagicDef, SpellName.MagicTink, SpellName.ManaConversion,
			SpellName.MeleeDef, SpellName.MissileDef, SpellName.Run, SpellName.Salvaging,
			SpellName.Spear, SpellName.Staff, SpellName.Sword, SpellName.Thrown,
			SpellName.TwoHanded, SpellName.Unarmed, SpellName.WarMagic, SpellName.WeaponTink};

        internal static SpellName[] protectionBuffs = new SpellName[]{SpellName.Armor,
			SpellName.BladePro, SpellName.PiercePro, SpellName.BludgePro, SpellName.FirePro,
			SpellName.ColdPro, SpellName.AcidPro, SpellName.LightningPro};

        internal static SpellName[] itemBuffs = new SpellName[]{SpellName.Impen, SpellName.BladeBane,
			SpellName.PierceBane, SpellName.BludgeBane, SpellName.FlameBane, SpellName.FrostBane,
			SpellName.AcidBane, SpellName.LightningBane, SpellName.BloodDrinker, SpellName.HeartSeeker,
			SpellName.Defender, SpellName.SwiftKiller, SpellName.SpiritDrinker, SpellName.HermeticLink};

        /// <summary>
        /// Parallel to skillBuffs: both hold 38 entries, and the position of a skill id here
        /// selects the SpellName at the same position there. Reordering either array without the
        /// other mismatches every skill.
        /// </summary>
        internal static int[] skillTypes = new int[]{38, 14, 29, 27, 19, 1, 2, 39, 31, 3,
            4, 20, 37, 42, 21, 32, 18, 22, 35, 33, 23, 36, 5, 15, 30, 16, 6, 7, 24, 40, 9, 10, 11,
            12, 41, 13, 34, 28}; 
        #endregion Sorted Arrays

        /// <summary>
        /// Returns the table's own row array, not a copy, so a caller that writes into it changes
        /// what every later lookup sees.
        /// </summary>
        internal static int[] GetSpells(SpellName spell)
        {
            return spells[(int)spell];
        }

        /// <summary>
        /// None gives -1 without touching the table; any other value reads the family of its row's
        /// first ID.
        /// </summary>
        internal static int GetSpellFamily(SpellName spell)
        {
            if (spell == SpellName.None) return -1;
            return st.GetById(spells[(int)spell][0]).Family;
        }

        /// <summary>
        /// An empty row gives "(None)". Otherwise the first ID's name loses a trailing " I" and
        /// then a trailing " Self", so a name like "X Self I" becomes "X Self" and then "X". The
        /// trims run in that order only; a name ending " I Self" keeps its " I".
        /// </summary>
        internal static string GetSpellName(SpellName spell)
        {
            if (spells[(int)spell].Length == 0) return "(None)";
            string name = st.GetById(spells[(int)spell][0]).Name;
            if (name.EndsWith(" I")) name = name.Remove(name.Length - 2);
            if (name.EndsWith(" Self")) name = name.Remove(name.Length - 5);
            return name;
        }

        /// <summary>
        /// Returns a spell ID from the row, or -1 for None or when no spell in the row passes every
        /// check. successChance is a percentage from 0 to 100.
        /// </summary>
        internal static int GetBestSpell(SpellName spell, int successChance)
        {
            if (spell == SpellName.None) return -1;

            int magSkill = 0;

            // The caster skill is chosen once from the school of the row's first spell and used
            // for every spell in the row. A school outside these four leaves magSkill at 0, which
            // makes the chance computed below very low.
            switch (st.GetById(spells[(int)spell][0]).School.Name)
            {
                case "Life Magic":
                    magSkill = PluginCore.Current.Hooks.Skill[SkillType.LifeMagic]; break;
                case "War Magic":
                    magSkill = PluginCore.Current.Hooks.Skill[SkillType.WarMagic]; break;
                case "Creature Enchantment":
                    magSkill = PluginCore.Current.Hooks.Skill[SkillType.CreatureEnchantment]; break;
                case "Item Enchantment":
                    magSkill = PluginCore.Current.Hooks.Skill[SkillType.ItemEnchantment]; break;
            }
			
            // Scans from the last ID down to index 0 and returns on the first match, so later
            // entries in a row are always tried before earlier ones.
            for (int j = spells[(int)spell].Length - 1; j >= 0; j--)
            {
                if (cf.IsSpellKnown(spells[(int)spell][j]))
                {
                    // The mana cost is cut to 30% when the ManaConversion skill is above 50. For
                    // example, with 100 mana a spell costing 150 is skipped at ManaConversion 40
                    // but accepted at 60, where it needs only 45.
                    if (!(PluginCore.Current.Hooks.Vital[VitalType.CurrentMana] <
						(double)st.GetById(spells[(int)spell][j]).Mana *
						((PluginCore.Current.Hooks.Skill[SkillType.ManaConversion] > 50) ? 0.3 : 1)))
                    {

                        // Logistic curve of the skill margin: with magSkill 300 and difficulty 300
                        // the exponent is 0, so chance = 1 - 1/2 = 0.5, or 50%. With magSkill 350
                        // and difficulty 300, exp(1.5) is about 4.48, giving 1 - 1/5.48, about
                        // 82%.
                        double chance = 1 - 1 / (1 + Math.Exp(0.03 *
						(magSkill - st.GetById(spells[(int)spell][j]).Difficulty)));
                        // The spell passes when its chance in percent is at least successChance;
                        // at exactly 50% against a request of 50 it is accepted.
                        if (!(chance * 100 < successChance))
                            return spells[(int)spell][j];
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns None if the ID is not in the spell table. Otherwise it returns the first enum
        /// value, in enum order, whose row contains the ID. If no row contains it, it returns the
        /// last enum value whose row's family matches the spell's family, and None if no family
        /// matches.
        /// </summary>
        internal static SpellName Get(int spellID)
        {
            SpellName result = SpellName.None;

            Spell spell = st.GetById(spellID);
            if (spell == null)
                return result;

            foreach (SpellName s in Enum.GetValues(typeof(SpellName)))
            {
                if (Array.IndexOf(spells[(int)s], spellID) >= 0) return s;
                // The family is read for every value before later values are checked, so the
                // fallback always keeps the last match rather than the first.
                int family = GetSpellFamily(s);
                if (family == spell.Family) result = s;
            }
            return result;
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not a
        /// SpellName member.
        /// </summary>
        internal static SpellName Get(string name)
        {
            return (SpellName)Enum.Parse(typeof(SpellName), name);
        }

        /// <summary>
        /// Decided only by the first ID's school name starting with "Item"; None returns false
        /// without a table lookup.
        /// </summary>
        public static bool IsItemSpell(SpellName spell)
        {
            if (spell == SpellName.None)
                return false;

            return st.GetById(spells[(int)spell][0]).School.Name.StartsWith("Item");
        }

        /// <summary>
        /// The skill's Decal skill-table id is found in skillTypes, and the SpellName at the same
        /// position in skillBuffs is returned.
        /// </summary>
        internal static SpellName Get(SkillInfoWrapper skill)
        {
            Skill skillinfo = ((Decal.Filters.FileService)CoreManager.Current.FileService).SkillTable.GetByName(skill.Name);
            int index = Array.IndexOf(skillTypes, skillinfo.Id);

            return skillBuffs[index];
        }

        /// <summary>
        /// Icon of the row's first spell; the same icon serves for every spell in the row.
        /// </summary>
        internal static int Icon(SpellName spell)
        {
            return st.GetById(spells[(int)spell][0]).IconId;
        }
    }
}
