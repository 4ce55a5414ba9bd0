/*
 * A list of fighters whose player name comes from the first fighter's inventory id with "p/"
 * removed, or a placeholder when empty.
 */
using System;
using System.Collections.Generic;
using Treatfighter.Interfaces;
using TreatFighterCalculator.Models;

namespace Treatfighter.Models
{
    public class TournamentTeam : List<Fighter>
    {
        public TournamentInstance tournament;

        public string PlayerName
        {
            get
            {
                if (Count == 0)
                {
                    return "? ? ? ? ?";
                }
                return this[0].InventoryId.Replace("p/", "");
            }
        }
    }
}
