/*
 * Declares the callback type for a command that receives its argument text.
 */
namespace ACPlus
{
    public delegate void CommandHandler(string args);
}
