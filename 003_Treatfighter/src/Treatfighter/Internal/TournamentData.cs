/*
 * Holds fighter ids and tournament instance and blueprint ids, read from JSON under short property
 * names.
 */
using System.Collections.Generic;

namespace Treatfighter.Internal
{
	struct TournamentData
	{
		/// <summary>
		/// The JsonRequired attribute makes deserialization fail when "fids" is missing.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("fids")]
		[Newtonsoft.Json.JsonRequired]
		internal List<int> FighterIds { get; set; }
		[Newtonsoft.Json.JsonProperty("tid")]
		internal int InstanceId { get; set; }
		[Newtonsoft.Json.JsonProperty("tbd")]
		internal int BlueprintId { get; set; }
	}
}
