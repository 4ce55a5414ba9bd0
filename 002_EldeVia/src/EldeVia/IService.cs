namespace EldeVia {
	/// <summary>
	/// Interface defining the required methods of a service
	/// </summary>
	public interface IService
	{
		/// <summary>
		/// Initialize the service with the specified conductor.
		/// </summary>
		/// <param name="conductor">Conductor.</param>
		void Initialize(Conductor conductor);


		/// <summary>
		/// Stop servce execution
		/// </summary>
		Deferred Stop();
	}
}
