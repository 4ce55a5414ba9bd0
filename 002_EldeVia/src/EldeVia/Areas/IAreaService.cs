/*
 * Internal service contract that reports the current area and returns a Deferred for entering one
 * by realm and area ID.
 */
using UnityEngine;


namespace EldeVia.Areas {
	interface IAreaService : IService {
		string GetAreaID();
		Area GetArea();
		Deferred EnterArea(string realmID, string areaID);
	}
}
