using System;

namespace EldeVia {
	/// <summary>
	/// Record of a scheduled call: func runs with args once time is reached, unless cancelled.
	/// </summary>
	public class DelayedCall {
		public bool cancelled;							// Whether this call was cancelled.
		public Action<object[]> func;					// The function to call.
		public object[] args;							// The args to pass in.
		public float time;								// The time to call the function at.

		/// <summary>
		/// Cancelling twice throws, so check cancelled first when a call may already be cancelled.
		/// </summary>
		public void Cancel() {							// Cancel this call.
			if(cancelled) {								// If this call was already cancelled...
				throw new Exception("Already cancelled Delayed Call!");	// ...throw an exception.
			}
			cancelled = true;							// Set cancelled.
		}
	}
}
