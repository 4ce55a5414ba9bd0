/*
 * Service that sets up empty tournament lists at initialization and calls RefreshList once after a
 * five-second delay. Stop hands back a new Deferred.
 */
using System.Collections;
using System.Collections.Generic;
using Treatfighter.Models;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using UnityEngine;

namespace EldeVia.Chi {
    public class ChiService : ServiceBehaviour, IChiService {

        public List<ITournament> Tournaments { get; private set; }
        public List<GameObject> TournamentsGO { get; private set; }

        public void Initialize(Conductor conductor) {
            Tournaments = new List<ITournament>();
            TournamentsGO = new List<GameObject>();
            StartCoroutine(Refresh());

        }

        IEnumerator Refresh() {
            yield return new WaitForSeconds(5);
            RefreshList();
            // Stops every coroutine on this behaviour, including this one, so the refresh runs a
            // single time.
            StopAllCoroutines();
        }

        public void RefreshList() {
        }


        public Deferred Stop() {
            return new Deferred();
        }
    }
}
