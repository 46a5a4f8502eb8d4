using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    using Util;

    /// <summary>
    /// Invoked with a single Message.
    /// </summary>
    public delegate void MessageHandler(Message message);
}
