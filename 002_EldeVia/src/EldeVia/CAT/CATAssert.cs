using UnityEngine;

namespace EldeVia.CAT
{
	/// <summary>
	/// Checks a fact and logs an error when it does not hold. Assert resolves with the result at
	/// once, or, when listening, keeps its Deferred open and checks again on every Invoke(context).
	/// </summary>
	[CATegory("Assertion")]
	public abstract class CATAssert : CATComponent
	{
		protected Deferred assertDeferred;
		protected bool listening;

		public virtual bool IsListening {
			get {
				return listening && assertDeferred != null;
			}
		}

		/// <summary>
		/// Subclasses call the base first, then check and pass the result to Invoke(bool).
		/// While listening this returns the Deferred already open.
		/// </summary>
		public virtual Deferred Assert(CATContext context, bool listen = false)
		{
			if (IsListening) {
				return assertDeferred;
			}
			listening = listen;
			assertDeferred = new Deferred();
			return assertDeferred;
		}

		/// <summary>
		/// Reports the checked result: a failure is logged; a one-off assertion resolves with it.
		/// </summary>
		protected void Invoke(bool passed)
		{
			if (!passed) {
				Debug.LogError("Assertion failed: " + name, this);
			}
			if (IsListening || assertDeferred == null) {
				return;
			}
			Deferred deferred = assertDeferred;
			assertDeferred = null;
			deferred.Callback(passed);
		}

		/// <summary>
		/// Checks again with the given context, as a listening assertion does on every change.
		/// </summary>
		protected void Invoke(CATContext context)
		{
			Assert(context);
		}
	}
}
