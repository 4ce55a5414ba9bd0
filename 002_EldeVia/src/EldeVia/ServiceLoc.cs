namespace EldeVia {
	/// <summary>
	/// Where a service is found: protocol "local" names a service of this conductor by path; any
	/// other protocol is resolved by the connection factory registered for it.
	/// </summary>
	public class ServiceLoc {
		public string protocol;		// The protocol of the service, "local" or a factory's protocol.
		public string path;			// The name or address of the service.
	}
}
