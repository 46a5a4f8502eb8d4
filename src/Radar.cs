/*
 * Drives the RadarService assembly entirely through reflection. Available checks that the assembly
 * loads and reports a high enough version. RadarObjType asks the service's static Instance to
 * create a blip type and forwards property writes to that object. RadarBlip registers a
 * WorldObject under such a type and can later take it off or put it back. Every call loads the
 * assembly and resolves its types by name again, ignoring case, and throws if a type is missing.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

namespace ACPlus
{
    internal static class Radar
    {
        internal static bool Available(Version minimum)
        {
            try
            {
                Assembly radar = Assembly.Load("RadarService");
                Type type = radar.GetType("RadarService.Radar", true, true);
                Version version = (Version)type.InvokeMember("Version", BindingFlags.Static |
                    BindingFlags.Public | BindingFlags.GetProperty, null, null, new object[0]);
                return version.CompareTo(minimum) >= 0;
            }
            catch (Exception) { return false; }
        }
    }

    internal class RadarObjType
    {
        /// <summary>
        /// Last value written through Enabled; the getter reads this cache, not the service, and it
        /// starts false.
        /// </summary>
        private bool enabled;
        /// <summary>
        /// Service-side object returned by CreateType; RadarBlip passes it back to the service
        /// through the Type property.
        /// </summary>
        private object type;

        /// <summary>
        /// Unlike Available, nothing here catches exceptions, so a missing assembly or member fails
        /// the construction. Distant is set on the created object only after CreateType returns it.
        /// </summary>
        internal RadarObjType(string name, int[] blipPatterns, int[] borderPatterns,
            Color[] blipColors, Color[] borderColors, bool distant)
        {
            Assembly radar = Assembly.Load("RadarService");
            Type radarType = radar.GetType("RadarService.Radar", true, true);
            Type type = radar.GetType("RadarService.RadarObjType", true, true);

            object instance = radarType.InvokeMember("Instance", BindingFlags.Static |
                BindingFlags.Public | BindingFlags.GetProperty, null, null, new object[0]);
            this.type = radarType.InvokeMember("CreateType", BindingFlags.Instance | BindingFlags.Public |
                BindingFlags.InvokeMethod, null, instance, new object[] { name, blipPatterns,
                    borderPatterns, blipColors, borderColors });
            type.InvokeMember("Distant", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty,
                null, this.type, new object[] { distant });
        }

        internal bool Enabled
        {
            get { return this.enabled; }
            set
            {
                this.enabled = value;

                Assembly radar = Assembly.Load("RadarService");
                Type type = radar.GetType("RadarService.RadarObjType", true, true);
                type.InvokeMember("Enabled", BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.SetProperty, null, this.type, new object[] { value });
            }
        }

        /// <summary>
        /// Write-only; the colour is passed straight to the service object and not kept here.
        /// </summary>
        internal Color BlipColor
        {
            set
            {
                Assembly radar = Assembly.Load("RadarService");
                Type type = radar.GetType("RadarService.RadarObjType", true, true);
                type.InvokeMember("BlipColor", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, this.type, new object[] { value });
            }
        }

        internal Color BorderColor
        {
            set
            {
                Assembly radar = Assembly.Load("RadarService");
                Type type = radar.GetType("RadarService.RadarObjType", true, true);
                type.InvokeMember("BorderColor", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, this.type, new object[] { value });
            }
        }

        internal object Type { get { return this.type; } }
    }

    internal class RadarBlip
    {
        /// <summary>
        /// True once the constructor has added the object, and afterwards mirrors the last
        /// AddObject or RemoveObject call made through OnRadar.
        /// </summary>
        private bool onRadar;
        /// <summary>
        /// Handle returned by the service's AddObject; it is what later add and remove calls pass
        /// back.
        /// </summary>
        private object blip;

        internal RadarBlip(RadarObjType type, Decal.Adapter.Wrappers.WorldObject target)
        {
            // Both checks run before any reflection, so bad arguments fail with ArgumentException
            // rather than a failure inside the service call.
            if (type == null)
                throw new ArgumentException("Blip type cannot be null");
            if (target == null)
                throw new ArgumentException("Blip target cannot be null");

            Assembly radar = Assembly.Load("RadarService");
            Type radarType = radar.GetType("RadarService.Radar", true, true);

            object instance = radarType.InvokeMember("Instance", BindingFlags.Static |
                BindingFlags.Public | BindingFlags.GetProperty, null, null, new object[0]);
            this.blip = radarType.InvokeMember("AddObject", BindingFlags.Instance | BindingFlags.Public |
                BindingFlags.InvokeMethod, null, instance, new object[] { type.Type, target });
            this.onRadar = true;
        }

        internal bool OnRadar
        {
            get { return this.onRadar; }
            set
            {
                // Setting the current value returns before any call, so repeating a value never
                // adds or removes the object twice.
                if (this.onRadar == value) return;
                this.onRadar = value;

                Assembly radar = Assembly.Load("RadarService");
                Type radarType = radar.GetType("RadarService.Radar", true, true);
                object instance = radarType.InvokeMember("Instance", BindingFlags.Static |
                    BindingFlags.Public | BindingFlags.GetProperty, null, null, new object[0]);

                if (value == true)
                    radarType.InvokeMember("AddObject", BindingFlags.Instance | BindingFlags.Public |
                        BindingFlags.InvokeMethod, null, instance, new object[] { this.blip });
                else
                    radarType.InvokeMember("RemoveObject", BindingFlags.Instance | BindingFlags.Public |
                        BindingFlags.InvokeMethod, null, instance, new object[] { this.blip });
            }
        }
    }
}
