namespace ChimaeraPlatform.Models
{
    public interface INamed
    {
        /// <summary>
        /// A user friendly name.
        /// </summary>
        string Name { get; }
    }
}
