/*
 * Declares storable records with a deletion height, a pending flag and an untyped identifier.
 */
namespace ChimaeraPlatform.Storage
{
    public interface IStorable
    {
        int DeletedHeight { get; set; }
        bool IsDeleted { get; }
        bool IsPending { get; set; }
        object GetId();
    }
}
