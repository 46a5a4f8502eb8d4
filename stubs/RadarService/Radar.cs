// Stand-in for the optional radar add-on "RadarService" that the plugin reaches by reflection
// (src/Radar.cs): it keeps the blip types and the blips now on the radar, and draws nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using Decal.Adapter.Wrappers;

namespace RadarService
{
    public class Radar
    {
        private static readonly Radar instance = new Radar();
        private readonly List<Blip> blips = new List<Blip>();

        public static Version Version
        {
            get { return typeof(Radar).Assembly.GetName().Version; }
        }

        public static Radar Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The blips now on the radar, in the order they were put there.
        /// </summary>
        public IList<Blip> Blips
        {
            get { return blips.AsReadOnly(); }
        }

        public RadarObjType CreateType(string name, int[] blipPatterns, int[] borderPatterns, Color[] blipColors, Color[] borderColors)
        {
            return new RadarObjType(name, blipColors[0], borderColors[0]);
        }

        public Blip AddObject(RadarObjType type, WorldObject target)
        {
            Blip blip = new Blip(type, target);
            AddObject(blip);
            return blip;
        }

        public void AddObject(Blip blip)
        {
            if (!blips.Contains(blip))
                blips.Add(blip);
        }

        public void RemoveObject(Blip blip)
        {
            blips.Remove(blip);
        }

        /// <summary>
        /// Forgets every blip, as a radar does when the game client starts anew.
        /// </summary>
        public void Clear()
        {
            blips.Clear();
        }
    }

    public class RadarObjType
    {
        public RadarObjType(string name, Color blipColor, Color borderColor)
        {
            Name = name;
            BlipColor = blipColor;
            BorderColor = borderColor;
            // A new type shows its blips until it is disabled.
            Enabled = true;
        }

        public string Name { get; private set; }
        public bool Distant { get; set; }
        public bool Enabled { get; set; }
        public Color BlipColor { get; set; }
        public Color BorderColor { get; set; }
    }

    public class Blip
    {
        public Blip(RadarObjType type, WorldObject target)
        {
            Type = type;
            Object = target;
        }

        public RadarObjType Type { get; private set; }
        public WorldObject Object { get; private set; }

        public override string ToString()
        {
            return Type.Name + " " + (Type.Enabled ? "enabled" : "disabled") + " " + Object.Name;
        }
    }
}
