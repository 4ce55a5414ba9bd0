using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	/// <summary>
	/// A context object is passed to all CAT Components when running.
	/// 
	/// Its primary job is to keep track of the Owner of a CAT Component tree and the current object targets.
	/// </summary>
	public class CATContext
	{
		public GameObject owner;
		
		/// <summary>
		/// The current targets, modifiable by Target actions etc.
		/// </summary>
		public List<GameObject> targets;
		
		/// <summary>
		/// The scope of this context.
		/// </summary>
		public Dictionary<string, ICATValue> scope = new Dictionary<string, ICATValue>();
		
		/// <summary>
		/// Initializes a new instance of the <see cref="EldeVia.CAT.CATContext"/> class.
		/// </summary>
		public CATContext()
		{
			// The scope here is created twice, once by the field initializer and again here.
			targets = new List<GameObject>();
			scope = new Dictionary<string, ICATValue>();
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="EldeVia.CAT.CATContext"/> class.
		/// </summary>
		/// <param name="owner">Owner.</param>
		public CATContext(GameObject owner)
		{
			this.owner = owner;
			targets = new List<GameObject>();
			scope = new Dictionary<string, ICATValue>();
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="context">Context.</param>
		public CATContext(CATContext context)
		{
			this.owner = context.owner;
			targets = new List<GameObject>(context.targets);
			// The scope dictionary is copied, but the ICATValue objects inside it are shared with
			// the source context.
			scope = new Dictionary<string, ICATValue>(context.scope);
		}

		/// <summary>
		/// Copy constructor variant that allows you to override the owner at the same time.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="owner">New owner.</param>
		public CATContext(CATContext context, GameObject owner)
		{
			this.owner = owner;
			targets = new List<GameObject>(context.targets);
			scope = new Dictionary<string, ICATValue>(context.scope);
		}
		
		/// <summary>
		/// Copy constructor variant that allows you to override the targets at the same time.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="newTargets">New targets.</param>
		public CATContext(CATContext context, List<GameObject> newTargets)
		{
			this.owner = context.owner;
			// The list passed in is kept as is, so later changes to it are visible through this
			// context.
			targets = newTargets;
			scope = new Dictionary<string, ICATValue>(context.scope);
		}

		/// <summary>
		/// Copy constructor variant that allows you to override the owner and targets at the same time.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="owner">New owner.</param>
		/// <param name="newTargets">New targets.</param>
		public CATContext(CATContext context, GameObject owner, List<GameObject> newTargets)
		{
			this.owner = owner;
			targets = newTargets;
			scope = new Dictionary<string, ICATValue>(context.scope);
		}

		/// <summary>
		/// Allows you to initialize the owner and targets at the same time.
		/// </summary>
		/// <param name="owner">Owner.</param>
		/// <param name="targets">Targets.</param>
		public CATContext(GameObject owner, List<GameObject> targets)
		{
			this.owner = owner;
			// Copied here, unlike the newTargets overloads.
			this.targets = new List<GameObject>(targets);
			scope = new Dictionary<string, ICATValue>();
		}
	}
}
