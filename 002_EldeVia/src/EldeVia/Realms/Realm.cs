namespace EldeVia.Realms {
	/// <summary>
	/// The realm a realm service has entered.
	/// </summary>
	public class Realm {
	}
}
