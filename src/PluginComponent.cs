namespace ACPlus {
    public abstract class PluginComponent {
        protected internal static PluginCore Core {
            get { return PluginCore.Current; }
        }

        /// <summary>
        /// These filters are read once, when the class is first used, so the Decal core must
        /// already be running before any component is touched.
        /// </summary>
        protected internal static readonly Decal.Adapter.Wrappers.CharacterFilter CharacterFilter =
            Decal.Adapter.CoreManager.Current.CharacterFilter;
        protected internal static readonly Decal.Adapter.Wrappers.WorldFilter WorldFilter =
            Decal.Adapter.CoreManager.Current.WorldFilter;
        protected internal static readonly Decal.Filters.FileService FileService =
            Decal.Adapter.CoreManager.Current.Filter<Decal.Filters.FileService>();

        /// <summary>
        /// Called by the PluginCore when the plugin is about to start
        /// </summary>
        internal virtual void Startup() { }
        /// <summary>
        /// Called by the Plugin core when it is about to shutdown
        /// </summary>
        internal virtual void Shutdown() { }
    }
}
