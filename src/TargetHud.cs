/*
 * Shows a small HUD for the selected creature: an icon for its best damage type and its health as
 * current over maximum. Selecting an object swaps the followed Creature and moves its
 * TargetChanged, HealthChanged and BestDamageChanged handlers. ReleaseObject drops the creature
 * when it leaves the world. Clicking the icon toggles a pop-up of seven damage icons, and picking
 * one sets BestDamage. When the show-target option is on and the radar is available, SetTarget
 * marks the creature's target with a single radar blip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using ACPlus.GUI;

using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    public class TargetHud : GUI.Base
    {
        private WorldFilter wf = Decal.Adapter.CoreManager.Current.WorldFilter;
        private CharacterFilter cf = Decal.Adapter.CoreManager.Current.CharacterFilter;

        /// <summary>
        /// The options are used directly as bools (Visible = _enabled, _showTargetsTarget ==
        /// false), so Option&lt;bool&gt; converts to bool.
        /// </summary>
        private Option<bool> _enabled, _showTargetsTarget;

        /// <summary>
        /// The menu is a separate HUD registered with the GuiManager. The icon click toggles it; a
        /// new selection, a release or a pick hides it.
        /// </summary>
        private PopUpHud vulnMenu;

        /// <summary>
        /// The followed creature, or null. This HUD's three handlers are attached to it only while
        /// it is held here.
        /// </summary>
        private Creature creature;

        private Dictionary<ObjectClass, RadarObjType> radarObjTypes;
        /// <summary>
        /// At most one blip exists, because SetTarget takes the old one off the radar before
        /// creating another.
        /// </summary>
        private RadarBlip radarBlip;
        /// <summary>
        /// Maps the damage type names used by Creature.BestDamage and the menu tags to Picture
        /// image ids.
        /// </summary>
        private Dictionary<string, int> vulnIcons;

        private Picture vulnTypeImage;
        private Label creatureHealth;
        private Creatures _creatures;

        public TargetHud()
            : base("hudTarget", -259, -67, -85, -35, false)
        {
            OptionGroup creatureHudGroup = PluginCore.Current.CharacterOptions.AddGroup("creaturehud");
            _creatures = PluginCore.Current["Creatures List"] as Creatures;
            // Both options default to false, so the HUD stays hidden and no blip is drawn until
            // they are turned on.
            _enabled = creatureHudGroup.Add<bool>("enabled", false); // this class
            _enabled.Changed += new EventHandler(OnEnabledChanged);

            _showTargetsTarget = creatureHudGroup.Add<bool>("showtarget", false);
            _showTargetsTarget.Changed += new EventHandler(OnShowTargetsTargetChanged);

            vulnIcons = new Dictionary<string, int>();
            vulnIcons.Add("Slash", 0x5B5B);
            vulnIcons.Add("Pierce", 0x5B56);
            vulnIcons.Add("Bludgeon", 0x5B2D);
            vulnIcons.Add("Fire", 0x5B39);
            vulnIcons.Add("Cold", 0x5B3E);
            vulnIcons.Add("Acid", 0x5B21);
            vulnIcons.Add("Lightning", 0x5B4B);

            // Starts with image 0, the same value used later when the best damage type has no
            // icon.
            vulnTypeImage = new Picture("imgVulnType", 0, 0, 32, 32, 0);
            vulnTypeImage.HudMouseEvent += new EventHandler<HudMouseEventArgs>(vulnTypeImage_HudMouseEvent);
            Add(vulnTypeImage);

            creatureHealth = new Label("lblCreatureHealth", 28, 15, 173, 29, "Times New Roman", 14, Color.White, "", WriteTextFormats.Center);
            Add(creatureHealth);

            Paint += new EventHandler<HudPaintEventArgs>(OnHudPaint);

            vulnMenu = new PopUpHud("hudVulnMenu", -319, -91, -167, -59, false);
            PluginCore.Current.GuiManager.Add(vulnMenu);
            vulnMenu.Paint += new EventHandler<HudPaintEventArgs>(OnVulnMenuPaint);

            // Each menu icon's Tag is the name OnMenuMouseEvent writes to BestDamage, so the tags
            // must match the vulnIcons keys.
            Picture imgVulnSlash = vulnMenu.Add(new Picture("imgSlash", 0, 0, 32, 32, this.vulnIcons["Slash"]));
            imgVulnSlash.HudMouseEvent += new EventHandler<HudMouseEventArgs>(OnMenuMouseEvent);
            imgVulnSlash.Tag = "Slash";

            Picture imgVulnPierce = vulnMenu.Add(new Picture("imgPierce", 20, 0, 52, 32, this.vulnIcons["Pierce"]));
            imgVulnPierce.HudMouseEvent += new EventHandler<HudMouseEventArgs>(OnMenuMouseEvent);
            imgVulnPierce.Tag = "Pierce";

            Picture imgVulnBlunt = vulnMenu.Add(new Picture("imgBludgeon", 40, 0, 72, 32, this.vulnIcons["Bludgeon"]));
            imgVulnBlunt.HudMouseEvent += new EventHandler<HudMouseEventArgs>(OnMenuMouseEvent);
            imgVulnBlunt.Tag = "Bludgeon";

            Picture imgVulnFire = vulnMenu.Add(new Picture("imgFire", 60, 0, 92, 32, this.vulnIcons["Fire"]));
            imgVulnFire.HudMouseEvent += new EventHandler<HudMouseEventArgs>(OnMenuMouseEvent);
            imgVulnFire.Tag = "Fire";

            Picture imgVulnCold = vulnMenu.Add(new Picture("imgCold", 80, 0, 112, 32, this.vulnIcons["Cold"]));
            imgVulnCold.HudMouseEvent += new EventHandler<HudMouseEventArgs>(OnMenuMouseEvent);
            imgVulnCold.Tag = "Cold";

            Picture imgVulnAcid = vulnMenu.Add(new Picture("imgAcid", 100, 0, 132, 32, this.vulnIcons["Acid"]));
            imgVulnAcid.HudMouseEvent += new EventHandler<HudMouseEventArgs>(OnMenuMouseEvent);
            imgVulnAcid.Tag = "Acid";

            Picture imgVulnElec = vulnMenu.Add(new Picture("imgLightning", 120, 0, 152, 32, this.vulnIcons["Lightning"]));
            imgVulnElec.HudMouseEvent += new EventHandler<HudMouseEventArgs>(OnMenuMouseEvent);
            imgVulnElec.Tag = "Lightning";

            CoreManager.Current.ItemSelected += new EventHandler<ItemSelectedEventArgs>(OnItemSelected);
            wf.ReleaseObject += new EventHandler<ReleaseObjectEventArgs>(OnReleaseObject);

            creature = null;

            // Blip types are built only when Radar.Available accepts this version; SetTarget
            // checks the same condition before using them.
            if (Radar.Available(new Version(1, 2, 0, 12)))
            {
                radarObjTypes = new Dictionary<ObjectClass, RadarObjType>();
                // The monster, player and NPC blip types differ only in their name and last
                // colour.
                radarObjTypes.Add(ObjectClass.Monster, new RadarObjType("Target of Target (Monster)", new int[] { 0 },
                    new int[] { 0x318CA6, 0x63298C, 0xCA6318, 0x98C632 }, new System.Drawing.Color[] { Color.Transparent },
                    new System.Drawing.Color[] { Color.FromArgb(255, 192, 0) }, false));

                radarObjTypes.Add(ObjectClass.Player, new RadarObjType("Target of Target (Player)", new int[] { 0 },
                    new int[] { 0x318CA6, 0x63298C, 0xCA6318, 0x98C632 }, new System.Drawing.Color[] { Color.Transparent },
                    new System.Drawing.Color[] { Color.FromArgb(255, 255, 255) }, false));

                radarObjTypes.Add(ObjectClass.Npc, new RadarObjType("Target of Target (NPC)", new int[] { 0 },
                    new int[] { 0x318CA6, 0x63298C, 0xCA6318, 0x98C632 }, new System.Drawing.Color[] { Color.Transparent },
                    new System.Drawing.Color[] { Color.FromArgb(255, 255, 0) }, false));

                // Vendors share the NPC blip type. Any other class has no entry, so SetTarget
                // makes no blip for it.
                radarObjTypes.Add(ObjectClass.Vendor, radarObjTypes[ObjectClass.Npc]);
            }

            // The two check boxes are bound to the same options that drive OnEnabledChanged and
            // OnShowTargetsTargetChanged.
            OptionsPane optionsPane = PluginCore.Current.OptionsWindow.Add(new OptionsPane("Target hud", new System.Drawing.Size(100, 100)));
            optionsPane.Add(new CheckBox("chkEnabled", 4, 4, -4, 21, "Arial", 16, System.Drawing.Color.White, "Enabled", _enabled));
            optionsPane.Add(new CheckBox("chkShowTarget", 4, 25, -4, 42, "Arial", 16, System.Drawing.Color.White, "Show target's target on radar", _showTargetsTarget));
        }

        private void OnHudPaint(object sender, HudPaintEventArgs e)
        {
            // Paints a black rectangle inside the vulnerability icon's 32 by 32 area.
            e.Graphics.FillRectangle(Brushes.Black, 5, 3, 23, 27);
        }

        private void vulnTypeImage_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            // Only a left button release toggles the menu; other mouse events are ignored.
            if (e.Type != HudMouseEventType.LeftButtonUp) return;

            vulnMenu.Visible = !vulnMenu.Visible;
        }

        private void OnShowTargetsTargetChanged(object sender, EventArgs e)
        {
            // Rerunning SetTarget removes the blip when the option goes off and draws one for the
            // current target when it goes on.
            if (creature != null && creature.LastKnownTarget != null)
                SetTarget(wf[creature.LastKnownTarget.Guid]);
        }

        private void OnEnabledChanged(object sender, EventArgs e)
        {
            // Turning the option on shows the HUD even with no creature selected; the next
            // selection sets visibility again.
            Visible = _enabled;
        }

        private void OnReleaseObject(object sender, ReleaseObjectEventArgs e)
        {
            // Unhooks the selected creature, takes its target's blip away, clears the health text
            // and closes the weakness menu when it leaves the world; the HUD's visibility is not
            // changed here.
            if (creature != null && e.Released.Id == creature.Guid)
            {
                creature.TargetChanged -= new Creature.TargetChangedEventHandler(OnTargetChanged);
                creature.HealthChanged -= new EventHandler(OnCreatureHealthChanged);
                creature.BestDamageChanged -= new EventHandler(creature_BestDamageChanged);
                // With a null object, SetTarget only removes the current blip.
                SetTarget(null);
                creature = null;
                creatureHealth.Text = "";
                vulnMenu.Visible = false;
            }
        }

        private void OnItemSelected(object sender, ItemSelectedEventArgs e)
        {
            // Reselecting the followed creature does nothing, so the menu stays open and the
            // handlers are not attached twice.
            if (creature != null && e.ItemGuid == creature.Guid) return;

            vulnMenu.Visible = false;

            // The old creature's handlers come off before it is replaced, so its events stop
            // updating this HUD.
            if (creature != null)
            {
                creature.TargetChanged -= new Creature.TargetChangedEventHandler(OnTargetChanged);
                creature.HealthChanged -= new EventHandler(OnCreatureHealthChanged);
                creature.BestDamageChanged -= new EventHandler(creature_BestDamageChanged);
            }

            // The creatures list gives null for an object it does not track, which leads to the
            // else branch.
            creature = _creatures[e.ItemGuid];
            if(creature != null)
            {
                // A creature with no known target takes the previous one's blip away.
                SetTarget(creature.LastKnownTarget != null ? wf[creature.LastKnownTarget.Guid] : null);

                creature.TargetChanged += new Creature.TargetChangedEventHandler(OnTargetChanged);
                creature.HealthChanged += new EventHandler(OnCreatureHealthChanged);
                creature.BestDamageChanged += new EventHandler(creature_BestDamageChanged);

                // With the HUD option off, the creature is still followed and its blip still set,
                // but the icon and health are not refreshed on selection.
                if (_enabled)
                {
                    Visible = true;

                    // Example: a BestDamage of Fire shows the Fire icon; a name missing from
                    // vulnIcons shows image 0.
                    if (vulnIcons.ContainsKey(creature.BestDamage))
                    {
                        vulnTypeImage.Image = vulnIcons[creature.BestDamage];
                    }
                    else
                    {
                        vulnTypeImage.Image = 0;
                    }

                    // A MaxHealth of -1 shows blank text; otherwise the text reads, for example,
                    // 120  /  300.
                    creatureHealth.Text = creature.MaxHealth == -1 ? "" : creature.Health + "  /  " + creature.MaxHealth;
                }
            }
            else
            {
                // Selecting anything that is not a tracked creature hides the HUD and removes the
                // blip; the health text is left as it was.
                Visible = false;
                SetTarget(null);
            }
        }

        private void creature_BestDamageChanged(object sender, EventArgs e)
        {
            // This runs only while this creature is followed, so creature is set here; it uses the
            // same name-to-icon rule as selection.
            if (vulnIcons.ContainsKey(creature.BestDamage))
            {
                vulnTypeImage.Image = vulnIcons[creature.BestDamage];
            }
            else
            {
                vulnTypeImage.Image = 0;
            }
        }

        private void OnCreatureHealthChanged(object sender, EventArgs e)
        {
            creatureHealth.Text = creature.MaxHealth == -1 ? "" : creature.Health + "  /  " + creature.MaxHealth;
        }

        private void OnTargetChanged(object source, EventArgs e)
        {
            // A target the world filter does not know gives null, and then SetTarget only removes
            // the old blip.
            SetTarget(wf[creature.LastKnownTarget.Guid]);
        }

        private void SetTarget(WorldObject obj)
        {
            // The previous blip is always removed first, so each call either replaces it or leaves
            // none.
            if (radarBlip != null)
            {
                radarBlip.OnRadar = false;
                radarBlip = null;
            }

            // No blip is drawn when the option is off, there is no object, or the target or the
            // followed creature is the player's own character.
            if (_showTargetsTarget == false || obj == null || obj.Id == cf.Id || (creature != null && creature.Guid == cf.Id)) return;

            if (Radar.Available(new Version(1, 2, 0, 12)))
            {
                if (!radarObjTypes.ContainsKey(obj.ObjectClass)) return;

                radarBlip = new RadarBlip(radarObjTypes[obj.ObjectClass], obj);
            }  
        }

        private void OnVulnMenuPaint(object sender, HudPaintEventArgs e)
        {
            // A translucent black fill with an orange border behind the icon row; only the brush
            // created here is disposed.
            using (SolidBrush back = new SolidBrush(Color.FromArgb(192, 0, 0, 0)))
                e.Graphics.FillRectangle(back, new Rectangle(4, 6, 144, 22));
            e.Graphics.DrawRectangle(Pens.Orange, new Rectangle(4, 6, 144, 22));
        }

        private void OnMenuMouseEvent(object sender, HudMouseEventArgs e)
        {
            // Acts on button down, unlike the icon's toggle on release. Eat then keeps the click
            // from being passed on.
            if (e.Type != HudMouseEventType.LeftButtonDown) return;

            Picture picture = sender as Picture;
            // With no creature left, as after it left the world, the choice is dropped.
            if (creature != null)
                creature.BestDamage = (string)picture.Tag;

            e.Eat = true;

            // The menu closes after any pick, even when no creature was set.
            vulnMenu.Visible = false;
        }
    }
}
