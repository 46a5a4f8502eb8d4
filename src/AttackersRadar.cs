using System;
using System.Collections.Generic;
using System.Drawing;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using ACPlus.GUI;

namespace ACPlus
{
	[FriendlyName("Attackers Radar")]
	public class AttackersRadar:PluginComponent
	{
		private RadarObjType _radarObj;
		/// <summary>
		/// Blips keyed by object id; stays null when the radar is unavailable, which is why the
		/// members that can run without the handlers check _radar first.
		/// </summary>
		private Dictionary<int,RadarBlip> _radarBlips;
		private bool _radar;
		private int _playerId;
		private Option<bool> _enabled;

		internal override void Startup()
		{
			OptionGroup grpRadar = Core.CharacterOptions.AddGroup("attackersradar");

			_enabled = grpRadar.Add<bool>("enabled", false);
			_enabled.Changed += OnEnabledChanged;
			Core.OptionsWindow.AddGeneralOpt(new CheckBox("chkShowAttackers", 4, 4, -4, 21, "Arial", 16, Color.White, "Show attackers on radar", _enabled));

			// Captured once at startup; Target compares every target id against it.
			_playerId = CharacterFilter.Id;

			if(Radar.Available(new System.Version(1,2,0,11)))
			{
				Core.AddMessageHandler(HandleMovement, 0xF74C);
				Core.AddAnimationHandler(HandleAnimation, 20, 81, 82, 83, 84);
                Core.AddAnimationHandler(HandleTargetedAnimation, 
                    88, 89, 90, 91, 92, 93, 94, 95, 96,
                    98, 99, 100, 101, 102, 103, 104, 105, 106
                    );

				_radar = true;
                _radarObj = new RadarObjType("Attacker", new int[] { 0x23880 }, new int[] { 0 }, new Color[] { Color.FromArgb(255, 96, 0) }, new Color[] { Color.Transparent }, false);
				_radarBlips = new Dictionary<int,RadarBlip>();
				WorldFilter.ReleaseObject += WorldFilterReleaseObject;
			}
			else
			{
				_radar = false;
			}
		}

		internal override void Shutdown()
		{
			_enabled.Changed -= OnEnabledChanged;
			// Without the radar branch in Startup the release handler was never added, so there is
			// nothing more to remove.
			if(!_radar) return;

			WorldFilter.ReleaseObject -= WorldFilterReleaseObject;
		}

		private void OnEnabledChanged(object sender, EventArgs e)
		{
			if(_radar)
				_radarObj.Enabled = _enabled;
		}

		void WorldFilterReleaseObject(object sender, Decal.Adapter.Wrappers.ReleaseObjectEventArgs e)
		{
			// A released object loses its radar mark but keeps its dictionary entry.
			if(_radarBlips.ContainsKey(e.Released.Id))
				_radarBlips[e.Released.Id].OnRadar = false;
		}

		public int BlipCount
		{
			get
			{
				if(!_radar) return 0;
				// Counts every blip created so far, including hidden ones, since entries are never
				// removed.
				return _radarBlips.Count;
			}
		}

		private void HandleMovement(Decal.Adapter.Message message)
		{
			int guid = message.Value<int>("object");
			// Types 6 and 8 carry a target id read with BitConverter at byte offset 20 of the raw
			// message; 7 and 9 drop targeting, and every other type is ignored.
			switch(message.Value<byte>("animation_type"))
			{
				case 6:
				case 8:
					int targetId = BitConverter.ToInt32(message.RawData, 20);
					Target(guid, targetId);
					return;
				case 7:
				case 9:
					Untarget(guid);
					break;
			}
		}

		private void HandleAnimation(Decal.Adapter.Message message)
		{
			int guid = message.Value<int>("object");
			// Any of these animations counts as the object no longer targeting anyone.
			Untarget(guid);
		}

		private void HandleTargetedAnimation(Decal.Adapter.Message message)
		{
			int guid = message.Value<int>("object");
			int targetId = message.Value<int>("targetid");
			Target(guid, targetId);
		}

		private void Untarget(int objId)
		{
			if(_radarBlips.ContainsKey(objId))
				_radarBlips[objId].OnRadar = false;
		}

		private void Target(int objId, int targetId)
		{
			// While the option is off no blip is created or shown, though Untarget calls from
			// other handlers still hide existing ones.
			if(!_enabled) return;
			
			// Example: a monster aiming at another player is hidden; one aiming at _playerId is
			// shown, and only objects of class Monster get a new blip.
			if(targetId != _playerId)
			{
				Untarget(objId);
			}
			else if(_radarBlips.ContainsKey(objId))
			{
				_radarBlips[objId].OnRadar = true;
			}
			else if(WorldFilter[objId].ObjectClass == Decal.Adapter.Wrappers.ObjectClass.Monster)
			{
				_radarBlips[objId] = new RadarBlip(_radarObj, WorldFilter[objId]);
			}
		}
	}
}
