/*
 * Paging styles for lists; None, listed first, is the default value.
 */
namespace EldeVia.CAT {
	public enum PageMode
	{
		None,
		Paginated,
		InfiniteScroll
	}
}
