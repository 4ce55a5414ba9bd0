/*
 * A read-only authored animation with a name, a Quality and a clip string.
 */
using System;

namespace Treatfighter.Models
{
    public interface IAnimation
    {
        System.Guid AuthoredId { get; }
        string Name { get; }
        Quality Quality { get; }
        string Clip { get; }
    }
}
