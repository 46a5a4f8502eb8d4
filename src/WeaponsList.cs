/*
 * Options pane that maps a usage text, a creature name or a vulnerability, to the weapon to use
 * for it. The mappings are stored as an OptionList of item ids in which 0 means unset. Each entry
 * is shown as a row keyed by its usage text in _contents. The pane follows the list's Added and
 * Removed events and each entry's Changed event, so clicks only change the options and the rows
 * are updated from them. Add Creature adds the selected monster's name with no weapon; clicking a
 * row's weapon label or icon assigns the selected weapon, and the remove icons clear the weapon or
 * delete the entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Decal.Adapter;
using Decal.Adapter.Wrappers;

using ACPlus.GUI;
using Decal.Interop.Input;

namespace ACPlus
{
	sealed class WeaponsList : OptionsPane
	{
		private readonly OptionList<int> _weapons;
		private readonly ListBox _list = new ListBox("lstWeapons", 0, 16, 0, -28);
		/// <summary>
		/// One row per usage text; Set builds a row the first time a usage is seen and afterwards
		/// only updates its weapon label, colour and icon.
		/// </summary>
		private readonly Dictionary<string, HorizontalSplit> _contents = new Dictionary<string, HorizontalSplit>();
		private readonly WorldFilter _wf = CoreManager.Current.WorldFilter;

		internal WeaponsList(OptionGroup options)
			: base("WeaponsList", new Size(106, 94))
		{
			_weapons = (OptionList<int>) options["weapon"];
			_weapons.Added += WeaponsAdded;
			_weapons.Removed += WeaponsRemoved;

			HorizontalSplit header = Add<HorizontalSplit>(new HorizontalSplit("splTitles", 0, 0, -16, 16, 40, 60));

			header[0].Add<Label>(new Label("lblUsage", 16, 0, 0, 0, "Arial", 16, Color.White, "Vulnerability/Creature"));
			header[1].Add<Label>(new Label("lblWeapon", 16, 0, -16, 0, "Arial", 16, Color.White, "Weapon to Use"));

			Add(_list);

			Button addButton = Add<Button>(new Button("btnAdd", -93, -25, -3, -3, "Arial", "Add Creature"));
			addButton.Clicked += BtnAddClicked;

			// Builds rows for entries already saved; passing isNew as true hooks each entry's
			// Changed event once.
			foreach (Option<int> weapon in _weapons)
			{
				Set(weapon, true);
			}
		}

		private void WeaponsRemoved(object sender, OptionEventArgs e)
		{
			Remove(((Option<int>)e.Option).Index);
		}

		private void WeaponsAdded(object sender, OptionEventArgs e)
		{
			Set(e.Option as Option<int>, true);
		}

		private void BtnAddClicked(object sender, EventArgs e)
		{
			WorldObject item = _wf[PluginCore.Current.Hooks.CurrentSelection];

			if (item == null)
			{
				return;
			}

			if (item.ObjectClass != ObjectClass.Monster)
			{
				return;
			}

			// Creatures are keyed by name, so a second creature with the same name adds nothing.
			if (_weapons.Contains(item.Name))
			{
				return;
			}

			_weapons.Add(item.Name, 0);
		}

		private void Set(Option<int> weapon, bool isNew)
		{
			if (isNew)
			{
				weapon.Changed += WeaponChanged;
			}

			// A value of 0 means no weapon is set, and the row reads "(Click to set)" in yellow;
			// an id the world filter can't find is shown in red.
			if (weapon == 0)
			{
				// Entries whose usage contains "Vulnerab" get no remove icon in the left column,
				// so they cannot be deleted from this pane.
				Set(weapon.Index, "(Click to set)", 0, Color.Yellow, !weapon.Index.Contains("Vulnerab"));

				return;
			}

			WorldObject item = _wf[weapon];

			if (item == null)
			{
				Set(weapon.Index, "(Weapon not found)", 0, Color.Red, !weapon.Index.Contains("Vulnerab"));

				return;
			}

			Set(weapon.Index, item.Name, item.Icon, Color.White, !weapon.Index.Contains("Vulnerab"));
		}

		private void WeaponChanged(object sender, EventArgs e)
		{
			Set(sender as Option<int>, false);
		}

		/// <summary>
		/// The showRemove flag matters only when the row is first built; later updates leave the
		/// left column unchanged.
		/// </summary>
		private void Set(string usage, string weapon, int icon, Color color, bool showRemove)
		{
			Picture remove;
			Picture weaponIcon;
			Picture removeWeapon;
			Label text;

			if (!_contents.ContainsKey(usage))
			{
				_contents.Add(usage, new HorizontalSplit("spl_" + usage, 0, 0, 0, 16, 40, 60));

				_list.Add(_contents[usage]);

				_contents[usage][0].Add<Label>(new Label("lblUsage", 16, 0, 0, 0, "Arial", 16, Color.White, usage));

				if (showRemove)
				{
					remove = _contents[usage][0].Add<Picture>(new Picture("picRemove", 0, 0, 16, 0, 0x11F8, new Rectangle(0, 0, 32, 32)));
					// Each clickable control carries the usage text in Tag, which the mouse
					// handlers use to find the list entry.
					remove.Tag = usage;
					remove.HudMouseEvent += RemoveHudMouseEvent;
				}

				text = _contents[usage][1].Add<Label>(new Label("lblWeapon", 16, 0, -16, 0, "Arial", 16, color, weapon));
				text.Tag = usage;
				text.HudMouseEvent += WeaponHudMouseEvent;

				weaponIcon = _contents[usage][1].Add<Picture>(new Picture("picWeapon", 0, 0, 16, 0, icon, new Rectangle(0, 0, 32, 32)));
				weaponIcon.Tag = usage;
				weaponIcon.HudMouseEvent += WeaponHudMouseEvent;

				removeWeapon = _contents[usage][1].Add<Picture>(new Picture("picRemove", -16, 0, 0, 0, 0x11F8, new Rectangle(0, 0, 32, 32)));
				removeWeapon.Tag = usage;
				removeWeapon.HudMouseEvent += RemoveWeaponHudMouseEvent;
			}
			else
			{
				text = (_contents[usage][1].GetControlByName("lblWeapon") as Label);
				weaponIcon = (_contents[usage][1].GetControlByName("picWeapon") as Picture);

				text.Text = weapon;
				text.Color = color;
				weaponIcon.Image = icon;
			}
		}

		private void WeaponHudMouseEvent(object sender, HudMouseEventArgs e)
		{
			if (e.Type != HudMouseEventType.LeftButtonDown)
			{
				return;
			}

			WorldObject selected = _wf[PluginCore.Current.Hooks.CurrentSelection];

			if (selected == null)
			{
				return;
			}

			// Only wands/staffs/orbs, melee weapons and missile weapons can be assigned; the row
			// changes through WeaponChanged when the entry raises Changed.
			if (selected.ObjectClass != ObjectClass.WandStaffOrb &&
				selected.ObjectClass != ObjectClass.MeleeWeapon &&
				selected.ObjectClass != ObjectClass.MissileWeapon)
			{
				return;
			}
			string usage = (string)((Element)sender).Tag;

			_weapons[usage].Value = selected.Id;
		}

		private void RemoveWeaponHudMouseEvent(object sender, HudMouseEventArgs e)
		{
			if (e.Type != HudMouseEventType.LeftButtonDown)
			{
				return;
			}

			string usage = (string)((Element)sender).Tag;

			// Setting 0 clears the weapon, which Set shows as "(Click to set)".
			_weapons[usage].Value = 0;
		}

		private void RemoveHudMouseEvent(object sender, HudMouseEventArgs e)
		{
			if (e.Type != HudMouseEventType.LeftButtonDown)
			{
				return;
			}

			// Only removes the entry from the list; the row itself is taken down through the
			// Removed event and Remove.
			_weapons.Remove((string)((Element)sender).Tag);
		}

		/// <summary>
		/// Takes down a row; the usage must be in _contents, or the dictionary lookup throws. The
		/// left remove icon is checked for first because vulnerability rows were built without one.
		/// </summary>
		public void Remove(string usage)
		{
			_list.Remove(_contents[usage]);

			if(_contents[usage][0].Contains("picRemove"))
			{
				_contents[usage][0].GetControlByName("picRemove").HudMouseEvent -= RemoveHudMouseEvent;
			}

			_contents[usage][1].GetControlByName("picRemove").HudMouseEvent -= RemoveWeaponHudMouseEvent;
		
			_contents.Remove(usage);
		}
	}
}
