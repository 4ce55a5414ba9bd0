/*
 * Declares a contract for objects that expose a single float probability.
 */
namespace ChimaeraPlatform.Models
{
    public interface IProbabilityRollable
    {
        float Probability { get; }
    }
}
