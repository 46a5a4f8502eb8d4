/*
 * Declares the callback type for handlers that receive a Message.
 */
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    public delegate void MessageHandler(Message message);
}
