/*
 * Declares a delegate type that takes one ChimaeraPlayer and returns nothing.
 */
using ChimaeraPlatform.Storage;
using ChimaeraPlatform.Internal;
using ChimaeraPlatform.Models;

namespace ChimaeraPlatform
{
    public delegate void ChimaeraNameDelegate(ChimaeraPlayer player);
}
