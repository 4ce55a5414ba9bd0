/*
 * Declares a delegate type that takes no parameters and returns nothing.
 */
using ChimaeraPlatform.Internal;
using ChimaeraPlatform.Models;

namespace ChimaeraPlatform.Interfaces
{
    public delegate void ChimaeraPlatformInitialized();
}
