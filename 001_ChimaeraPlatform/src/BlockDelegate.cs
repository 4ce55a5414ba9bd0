using BitcoinWrapper.Data;
using System.Linq;

namespace ChimaeraPlatform
{
    /// <summary>
    /// Handles the activities of a block.
    /// </summary>
    /// <param name="block">The block to process activities from.</param>
    public delegate void BlockDelegate(Block block);
}
