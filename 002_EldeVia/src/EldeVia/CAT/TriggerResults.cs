/*
 * Pairs a trigger's boolean state with its target list, which is stored as given rather than
 * copied.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	public class TriggerResults
	{
		public bool state;
		public List<GameObject> targets;
		
		public TriggerResults(bool state_, List<GameObject> targets_)
		{
			state = state_;
			
			targets = targets_;
		}
	}
}
