/*
 * Marks a type as authored content identified by a Guid AuthoredId.
 */
using System;

namespace Treatfighter.Interfaces
{
    public interface IAuthored
    {
        Guid AuthoredId { get; }
    }
}
