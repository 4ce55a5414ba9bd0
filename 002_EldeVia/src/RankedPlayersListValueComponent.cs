/*
 * Supplies a paged list of ranked players for CAT list bindings. GetRange fetches one page from
 * the game state and reuses a pool of holder GameObjects, growing or shrinking it to the page size
 * and pointing each holder at one player. GetValue and Sort work on whatever the pool holds after
 * the last GetRange, and Count reports the total number of players.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using UnityEngine;
using TreatFighterCalculator;

public class RankedPlayersListValueComponent : CATCustomValueComponent<List<GameObject>>, ICATListValue<GameObject>, ICATListValue, ICATListDatasource<GameObject>, ICATListDatasource {
	public List<ObjectHolderComponent> pool;

    public int StartingPage {
        get {
            // Integer division by 4, so rank 10 opens page 2 and ranks 0 to 3 open page 0.
            return TreatfighterGameService.Instance.State.CurrentPlayerInventory.Rank / 4;
        }
    }

	public IList CreateNewList ()
	{
		return new List<GameObject> ();
	}

	public object GenericSort (CATContext context, SortDirection sortDirection, string fieldName = "")
	{
		return Sort (context, sortDirection, fieldName);
	}

	public List<GameObject> Sort(CATContext context, SortDirection sortDirection, string fieldName = "")
    {
        // Sorts a copy, so the pool's own order stays as GetRange left it.
        List<GameObject> inputList = new List<GameObject>(GetValue(context));
		if (string.IsNullOrEmpty (fieldName)) {
			// With no field name this falls back to ordering by the holder name, the player id.
			inputList.Sort ((a, b) => string.CompareOrdinal (a.name, b.name));
		} else {
			inputList.Sort (new FieldComparer<GameObject> (fieldName));
		}

		if ( sortDirection == SortDirection.descending ) {
			// Descending order is the ascending result reversed.
			inputList.Reverse ();
		}
        return inputList;
    }

	public List<GameObject> GetRange (CATContext context, int index, int count)
	{
        var inputList = TreatfighterGameService.Instance.State.GetRankedPlayers(index, count);
		if ( pool == null ) {
			pool = new List<ObjectHolderComponent> ();
		}
		// Adds holders until there is one per player; new ones are named "pool" until the loop
		// below renames them.
		if ( inputList.Count > pool.Count ) {
			for ( int i = pool.Count; i < inputList.Count; ++i ) {
				GameObject rankedPlayerItem = new GameObject ("pool", typeof(ObjectHolderComponent));
				ObjectHolderComponent holder = rankedPlayerItem.GetComponent<ObjectHolderComponent> ();
				pool.Add (holder);
			}
		}

		// Extra holders are destroyed and removed. For example, a pool of 5 and a page of 3
		// destroys indices 3 and 4 and then removes 2 entries starting at index 3.
		if ( pool.Count > inputList.Count ) {
			for ( int i = inputList.Count ; i < pool.Count ; ++i ) {
				GameObject.Destroy (pool [i].gameObject);
			}
			pool.RemoveRange (inputList.Count, pool.Count - inputList.Count);
		}
		// mutate pool object data to point to inputlist data.
		for ( int i = 0 ; i < inputList.Count ; ++i ) {
			pool [i].Object = inputList [i];
			pool [i].name = inputList [i].Id;
            // Each reused holder is marked changed, because its GameObject stays the same while
            // its Object now points at a different player.
            pool [i].gameObject.MarkPropertyChanged("Object");
		}
		return pool.Select (o => o.gameObject).ToList ();
	}

	public List<GameObject> GetSortedRange(CATContext context, int index, int count, SortDirection sortDirection, UntypedValue sortField) {
		// Returns the same as GetRange; the sort direction and field are not applied here.
		return GetRange (context, index, count);
	}

	public override List<GameObject> GetValue (CATContext context)
	{
		return pool.Select (o => o.gameObject).ToList ();
	}

	public int Count (CATContext context)
	{
		// The total comes from the game state rather than the pool, so it counts all players, not
		// only the loaded page.
		return TreatfighterGameService.Instance.State.CountPlayers();
	}
}
