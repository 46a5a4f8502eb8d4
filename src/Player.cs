/*
 * Answers questions about the player's position and character: whether they are indoors, whether a
 * creature is in range, a cost for reaching and facing a creature, and their skills filtered by
 * training. Positions and ids come from the character and world filters captured when the
 * component is built.
 */
using System;
using System.Collections.Generic;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Filters;
using System.Collections.ObjectModel;
using Decal.Interop.Input;

namespace ACPlus
{
    [FriendlyName("Player")]
    public class Player : PluginComponent
    {
        public bool Indoors
        {
            get
            {
                return ((Core.Hooks.Landcell & 0xFF00) != 0);
            }
        }

        public bool WithinRadarRange(Creature creature)
        {
            // The range limit is 50/160 outdoors and 50/480 indoors, a third as far.
            return wf.Distance(cf.Id, creature.Guid) < (50.0 / ((Indoors) ? 480.0 : 160.0));
        }

        public double DistanceToFace(Creature creature)
        {
            double distance; //this is what we'll be returning
            double heading; //our desired heading

            int guid = creature.Guid;
            distance = wf.Distance(cf.Id, guid, true) * 240;
            double X = wf[guid].Coordinates().EastWest - wf[cf.Id].Coordinates().EastWest;
            double Y = wf[guid].Coordinates().NorthSouth - wf[cf.Id].Coordinates().NorthSouth;
            //keep in mind our compass is: 0 N, 1.57 E, -3.14 S, -1.57 W
            if (Y == 0)
                heading = (X < 0) ? -1.5707963267948966 : 1.5707963267948966;
            else
            {
                // Atan alone covers only half the circle, so the two corrections turn it toward a
                // full bearing. For X = -1 and Y = 1, atan gives -π/4; adding π for the negative
                // result and π again for the negative X gives 7π/4.
                heading = Math.Atan(X / Y);
                heading += (heading < 0) ? Math.PI : 0;
                heading += (X < 0) ? Math.PI : 0;
            }

            heading -= Core.Hooks.HeadingRadians;
            // Only one wrap of 2π is applied to bring the relative angle toward the range -π to π.
            heading += (heading < -Math.PI) ? 2 * Math.PI : 0;
            heading -= (heading > Math.PI) ? 2 * Math.PI : 0;
            // Turning adds up to 4 units: a target straight behind (π) adds 4, and one at 90
            // degrees adds 2.
            distance += Math.Abs(heading) / Math.PI * 4;
            return distance;
        }

        /// <summary>
        /// Returns a collection of the characters skills sorted alphabetically by name. 
        /// </summary>
        /// <param name="trainingType">Filter list results (Trained, Specialized, Untrained)</param>
        /// <returns>Collection of skills by skill name.</returns>
        public ReadOnlyCollection<SkillInfoWrapper> Skills(TrainingType trainingType) {
			SortedList<string, SkillInfoWrapper> sl = new SortedList<string, SkillInfoWrapper>();
			// SortedList keys by name, so Values come out alphabetical. Two skills with the same
			// name would make Add throw.
			foreach(SkillInfoWrapper sk in cf.Skills) {
				if(sk.Training == trainingType)
					sl.Add(sk.Name, sk);
			}
			return new ReadOnlyCollection<SkillInfoWrapper>(sl.Values);
        }
		
        public int Id
        {
            get
            {
                return cf.Id;
            }
        }
        private CharacterFilter cf = CoreManager.Current.CharacterFilter;
        private WorldFilter wf = CoreManager.Current.WorldFilter;
    }
}
