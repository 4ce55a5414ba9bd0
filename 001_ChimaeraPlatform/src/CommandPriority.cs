/*
 * Named integer priority levels spaced fifty apart, from -100 to 100, with Normal at zero.
 */
namespace ChimaeraPlatform
{
    public static class CommandPriority
    {
        public const int Highest = 100;
        public const int High = 50;
        public const int Normal = 0;
        public const int Low= -50;
        public const int Lowest = -100;
    }
}
