namespace EldeVia {

	/// <summary>
	/// An interface that defines a ConnectionFactory
	/// </summary>
	public interface IConnectionFactory
	{
		/// <summary>
		/// Get service protocol
		/// </summary>
		/// <returns>Protocol.</returns>
		string GetProtocol();

		/// <summary>
		/// Gets the service.
		/// </summary>
		/// <returns>The service.</returns>
		/// <param name="serviceLoc">Service Location.</param>
		Deferred GetService(ServiceLoc serviceLoc);

		/// <summary>
		/// Disconnect from all Services
		/// </summary>
		void DisconnectAll();
	}
}
