/*
 * Paging directions Previous, Next or Custom; Previous is the default value.
 */
namespace EldeVia.CAT {
	public enum PageDirection
	{
		Previous,
		Next,
		Custom
	}
}
