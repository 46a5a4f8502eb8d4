// Stand-in for the Decal framework's file service: the spell, skill and component tables, read from tables.txt beside Decal.dll.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Decal.Adapter;

namespace Decal.Filters
{
    /// <summary>
    /// The game's data tables, read at first use from tables.txt next to the Decal assembly. One record a line,
    /// tab-separated; lines starting with # are comments:
    ///   spell, id, name, family, school, difficulty, mana, duration, iconid, isdebuff, components
    ///   skill, id, name
    ///   component, id, name, iconid
    /// </summary>
    public class FileService
    {
        private readonly object gate = new object();
        private SpellTable spells;
        private SkillTable skills;
        private ComponentTable components;

        internal FileService()
        {
        }

        public SpellTable SpellTable
        {
            get { Load(); return spells; }
        }

        public SkillTable SkillTable
        {
            get { Load(); return skills; }
        }

        public ComponentTable ComponentTable
        {
            get { Load(); return components; }
        }

        private void Load()
        {
            lock (gate)
            {
                if (spells != null)
                    return;
                // This stub reads its tables from tables.txt beside the assembly and throws
                // FileNotFoundException when it is missing; Decal takes these tables from the game
                // client's own data files.
                string path = Path.Combine(Path.GetDirectoryName(typeof(FileService).Assembly.Location), "tables.txt");
                if (!File.Exists(path))
                    throw new FileNotFoundException("The Decal stand-in's data file is missing.", path);
                SpellTable spellTable = new SpellTable();
                SkillTable skillTable = new SkillTable();
                ComponentTable componentTable = new ComponentTable();
                Dictionary<string, SpellSchool> schools = new Dictionary<string, SpellSchool>();
                int lineNumber = 0;
                foreach (string line in File.ReadAllLines(path))
                {
                    lineNumber++;
                    if (line.Trim().Length == 0 || line.StartsWith("#"))
                        continue;
                    string[] f = line.Split('\t');
                    try
                    {
                        switch (f[0])
                        {
                            case "spell":
                                SpellSchool school;
                                if (!schools.TryGetValue(f[4], out school))
                                    schools.Add(f[4], school = new SpellSchool(f[4]));
                                List<int> ids = new List<int>();
                                foreach (string id in (f.Length > 10 ? f[10] : "").Trim().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                                    ids.Add(Int(id));
                                spellTable.Add(Int(f[1]), f[2], new Spell(Int(f[1]), f[2], Int(f[3]), school, Int(f[5]), Int(f[6]),
                                    double.Parse(f[7], NumberStyles.Float, CultureInfo.InvariantCulture), Int(f[8]), f[9].Trim() == "1", ids.ToArray()));
                                break;
                            case "skill":
                                skillTable.Add(Int(f[1]), f[2], new Skill(Int(f[1]), f[2]));
                                break;
                            case "component":
                                componentTable.Add(Int(f[1]), f[2], new SpellComponent(Int(f[3])));
                                break;
                            default:
                                throw new FormatException("unknown record kind " + f[0]);
                        }
                    }
                    catch (Exception e)
                    {
                        throw new FormatException(path + " line " + lineNumber + ": " + e.Message, e);
                    }
                }
                skills = skillTable;
                components = componentTable;
                spells = spellTable;
            }
        }

        private static int Int(string text)
        {
            return unchecked((int)MessageStruct.ParseInteger(text));
        }
    }

    /// <summary>Records by id and by exact name; null when there is none.</summary>
    public class IdNameTable<T> where T : class
    {
        private readonly Dictionary<int, T> byId = new Dictionary<int, T>();
        private readonly Dictionary<string, T> byName = new Dictionary<string, T>();

        internal IdNameTable()
        {
        }

        public T GetById(int id)
        {
            T item;
            return byId.TryGetValue(id, out item) ? item : null;
        }

        public T GetByName(string name)
        {
            T item;
            return name != null && byName.TryGetValue(name, out item) ? item : null;
        }

        internal void Add(int id, string name, T item)
        {
            byId[id] = item;
            if (!byName.ContainsKey(name))
                byName.Add(name, item);
        }
    }

    public class SpellTable : IdNameTable<Spell>
    {
        internal SpellTable()
        {
        }
    }

    public class SkillTable : IdNameTable<Skill>
    {
        internal SkillTable()
        {
        }
    }

    public class ComponentTable : IdNameTable<SpellComponent>
    {
        internal ComponentTable()
        {
        }
    }

    public class Spell
    {
        internal Spell(int id, string name, int family, SpellSchool school, int difficulty, int mana, double duration, int iconId, bool isDebuff, int[] componentIds)
        {
            Id = id;
            Name = name;
            Family = family;
            School = school;
            Difficulty = difficulty;
            Mana = mana;
            Duration = duration;
            IconId = iconId;
            IsDebuff = isDebuff;
            ComponentIDs = componentIds;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public int Family { get; private set; }
        /// <summary>"Life Magic", "War Magic", "Creature Enchantment" or "Item Enchantment".</summary>
        public SpellSchool School { get; private set; }
        public int Difficulty { get; private set; }
        public int Mana { get; private set; }
        /// <summary>Seconds.</summary>
        public double Duration { get; private set; }
        /// <summary>The full image id, e.g. 0x06001234.</summary>
        public int IconId { get; private set; }
        public bool IsDebuff { get; private set; }
        public int[] ComponentIDs { get; private set; }
    }

    public class SpellSchool
    {
        internal SpellSchool(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class Skill
    {
        internal Skill(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
    }

    public class SpellComponent
    {
        internal SpellComponent(int iconId)
        {
            IconId = iconId;
        }

        /// <summary>The full image id.</summary>
        public int IconId { get; private set; }
    }
}
