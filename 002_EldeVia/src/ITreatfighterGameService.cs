/*
 * Extends the generic Chimaera game service contract for the Treatfighter game and its state. It
 * adds lookups keyed by integer candy and fighter type IDs, and calls to refresh data and lists.
 * It also exposes client configuration, four named colours, an FTUEState that can be set or reset,
 * and GameObject lists.
 */
using System.Collections.Generic;
using UnityEngine;

using ChimaeraPlatform;

using TreatFighter.Authoring;
using Treatfighter;
using Treatfighter.Models;

public interface ITreatfighterGameService : IChimaeraGameService<TreatfighterGame, TreatfighterGameState>
{
	bool HasCandyType(int candy);
	Sprite GetCandyIcon(int candy);
	AuthoredCandyType GetCandyType(int candy);

	void UpdateFightersForSale();
	AuthoredFighterType GetFighterType(int ftid);
	int GetFighterTypeId(AuthoredFighterType ft);

	void UpdateData();
	void InitLists();

	List<GameObject> LocalNames { get; }

	ChimaeraClientConfiguration ClientConfiguration { get; }

	Color CommonColor { get; }
	Color UncommonColor { get; }
	Color RareColor { get; }
	Color EpicColor { get; }

	FTUEState FTUEState { get; set; }
	FTUEState ResetFTUEState();

	List<GameObject> TreatsGO { get; }
}
