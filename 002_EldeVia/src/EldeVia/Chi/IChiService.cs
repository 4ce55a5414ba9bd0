using System.Collections.Generic;
using Treatfighter.Models;
using UnityEngine;

namespace EldeVia.Chi {
	/// <summary>
	/// Lists the tournaments on offer, with one holder object for each.
	/// </summary>
	public interface IChiService : IService {
		List<ITournament> Tournaments { get; }
		List<GameObject> TournamentsGO { get; }

		void RefreshList();
	}
}
