/*
 * At startup, registers an InfoHud with the core GUI manager and fills it with items in a fixed
 * order. Shutdown does nothing.
 */
using System;
using System.Windows.Forms;

namespace ACPlus
{
    [Decal.Adapter.FriendlyName("Info Hud")]
    public class InfoHudManager : PluginComponent
    {
        private InfoHud _hud;

        internal override void Startup()
        {
            this._hud = InfoHudManager.Core.GuiManager.Add<InfoHud>(new InfoHud());
            this._hud.Add(new InfoHudItems.Clock());
            this._hud.Add(new InfoHudItems.BuffsIcon());
            this._hud.Add(new InfoHudItems.ExperienceIcon(InfoHudItems.ExperienceIconType.ExperiencePerHour));
            this._hud.Add(new InfoHudItems.ExperienceIcon(InfoHudItems.ExperienceIconType.ExperiencePerHourInterval));
            this._hud.Add(new InfoHudItems.CorpseIcon());
            if (Radar.Available(new Version(1, 2, 0, 41)))
                this._hud.Add(new InfoHudItems.HighlightIcon());
            this._hud.Add(new InfoHudItems.PuzzleIcon());
        }

        internal override void Shutdown()
        {}
    }
}
