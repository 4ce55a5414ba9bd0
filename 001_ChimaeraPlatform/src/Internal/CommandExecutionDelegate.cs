/*
 * Declares an internal delegate taking a player, a command and an integer index.
 */
using ChimaeraPlatform.Models;

namespace ChimaeraPlatform.Internal
{
    internal delegate void CommandExecutionDelegate(ChimaeraPlayer player, Command command, int index);
}
