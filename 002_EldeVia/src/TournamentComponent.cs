/*
 * Presents one tournament to the scene as lists of GameObjects, each carrying an
 * ObjectHolderComponent whose Object is a single result, reward or team. Each list is built from
 * Tournament on its first read and cached until Reset destroys the objects and clears the caches.
 * Reset and every global OnBlock event fire one event per list plus one for the tournament, and
 * mark the matching properties as changed. Start makes the OnBlock subscription and OnDestroy
 * drops it.
 */
using System.Collections.Generic;
using ChimaeraPlatform.Models;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using Treatfighter.Models;
using UnityEngine;

public class TournamentComponent : CATEventManager
{
    private List<GameObject> fighterResults;
    private List<GameObject> recipeRewards;
    private List<GameObject> candyRewards;
    private List<GameObject> currentPlayers;

    private EventSubscription sub;
    
    /// <summary>
    /// Must be set before any list property is first read, because those getters enumerate it.
    /// </summary>
    public ITournament Tournament { get; set; }

    
    /// <summary>
    /// Null when Tournament is not a TournamentInstance, including when it is a blueprint or unset.
    /// </summary>
    public TournamentInstance TournamentInstance 
    {
        get
        {
            if (Tournament is TournamentInstance)
            {
                return Tournament as TournamentInstance;
            }
            return null;
        }
    }

    /// <summary>
    /// An instance reports its blueprint's id and a blueprint reports its own Id, so both forms map
    /// to the same id; anything else, null included, gives -1.
    /// </summary>
    public int TournamentId
    {
        get
        {
            if (Tournament is TournamentInstance)
            {
                return (Tournament as TournamentInstance).TournamentBlueprintId;
            }
            if (Tournament is TournamentBlueprint)
            {
                return (Tournament as TournamentBlueprint).Id;
            }

            return -1;
        }
    }
    
    private void DestroyGOs(List<GameObject> lst)
    {
        if (lst == null)
        {
            return;
        }

        // Unity defers Destroy until after the current update, so the objects still exist until
        // then.
        for (var i = 0; i < lst.Count; i++)
        {
            Destroy(lst[i]);
        }
    }

    public void Reset()
    {
        DestroyGOs(fighterResults);
        DestroyGOs(recipeRewards);
        DestroyGOs(candyRewards);
        DestroyGOs(currentPlayers);

        // With the caches cleared, the next read of each list property rebuilds it from the
        // current Tournament.
        fighterResults = null;
        recipeRewards = null;
        candyRewards = null;
        currentPlayers = null;

        FireAllEvents();
    }

    public List<GameObject> FighterResults
    {
        get
        {
            if (fighterResults != null)
            {
                return fighterResults;
            }
            fighterResults = new List<GameObject>();

            foreach (var result in Tournament.CurrentPlayerFighterResults)
            {
                // Each object is named after the fighter and holds the whole result.
                var go = new GameObject(result.Fighter.Name, typeof(ObjectHolderComponent));
                go.GetComponent<ObjectHolderComponent>().Object = result;
                fighterResults.Add(go);
            }

            return fighterResults;
        }
    }

    public List<GameObject> CurrentPlayers
    {
        get
        {
            if (currentPlayers == null)
            {
                currentPlayers = new List<GameObject>();

                var tps = Tournament.GetTeams();

                foreach (TournamentTeam teams in tps)
                {
                    var go = new GameObject(teams.PlayerName, typeof(ObjectHolderComponent));
                    go.GetComponent<ObjectHolderComponent>().Object = teams;
                    currentPlayers.Add(go);
                }

                //Hack until we sort out how to estimate the number of open players
                for (var i = 0; i < Tournament.OpenSlots; i++)
                {
                    // With 3 teams and 2 open slots the list gets 5 objects, the last 2 holding
                    // new empty TournamentTeam placeholders.
                    var open = new TournamentTeam();

                    var go = new GameObject(open.PlayerName, typeof(ObjectHolderComponent));
                    go.GetComponent<ObjectHolderComponent>().Object = open;
                    currentPlayers.Add(go);
                }
            }

            return currentPlayers;
        }
    }

    public List<GameObject> CurrentPlayerRecipeRewards
    {
        get
        {
            if (recipeRewards != null)
            {
                return recipeRewards;
            }
            recipeRewards = new List<GameObject>();

            foreach (var result in Tournament.CurrentPlayerRecipeRewards)
            {
                var go = new GameObject("Recipe Reward " + result.Id, typeof(ObjectHolderComponent));
                go.GetComponent<ObjectHolderComponent>().Object = result;
                recipeRewards.Add(go);
            }

            return recipeRewards;
        }
    }

    public List<GameObject> CurrentPlayerCandyRewards
    {
        get
        {
            if (candyRewards != null)
            {
                return candyRewards;
            }

            candyRewards = new List<GameObject>();

            foreach (var result in Tournament.CurrentPlayerCandyRewards)
            {
                var go = new GameObject(result.Candy.Name, typeof(ObjectHolderComponent));
                go.GetComponent<ObjectHolderComponent>().Object = result;
                candyRewards.Add(go);
            }

            return candyRewards;
        }
    }


    protected override void Start()
    {
        base.Start();
        // The subscription is kept so OnDestroy can remove it; each new block fires the events
        // again but leaves the cached lists in place.
        sub = SubscribeGlobal("OnBlock", (e) =>
        {
            FireAllEvents();
        });
    }

    private void FireAllEvents()
    {
        FireEvent("FighterResults", Tournament);
        FireEvent("CurrentPlayerRecipeRewards", Tournament);
        FireEvent("CurrentPlayerCandyRewards", Tournament);
        FireEvent("CurrentPlayers", Tournament);
        FireEvent("Tournament", Tournament);

        // These names match the public properties above, so renaming a property means changing its
        // string here too.
        gameObject.MarkPropertyChanged("FighterResults");
        gameObject.MarkPropertyChanged("CurrentPlayerRecipeRewards");
        gameObject.MarkPropertyChanged("CurrentPlayerCandyRewards");
        gameObject.MarkPropertyChanged("CurrentPlayers");
        gameObject.MarkPropertyChanged("Tournament");
    }

    protected override void OnDestroy()
    {
        // If Start never ran, sub is null and only the base cleanup happens.
        if (sub != null)
        {
            sub.Unsubscribe();
        }
        base.OnDestroy();
    }
}
