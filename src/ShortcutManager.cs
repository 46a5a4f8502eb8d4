/*
 * A plugin component that, at startup, creates a ShortcutHud from the "shortcuthud" option group
 * and registers it with the GUI manager, and shuts it down at shutdown.
 */
namespace ACPlus
{
    [Decal.Adapter.FriendlyName("Shortcut Manager")]
    public class ShortcutManager : PluginComponent
    {
        private ShortcutHud _hud;

        internal override void Startup()
        {
            OptionGroup opts = Core.CharacterOptions.AddGroup("shortcuthud");
            _hud = new ShortcutHud(opts);
            Core.GuiManager.Add<ShortcutHud>(_hud);
        }
        internal override void Shutdown()
        {
            _hud.Shutdown();
        }
    }
}
