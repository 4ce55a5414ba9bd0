/*
 * Mirrors the game state exposed by State as Unity GameObjects, keeping one list per category:
 * tournaments, fighters, expeditions, recipes, candy, sale listings, sweeteners, local names,
 * bundles and goodies. Each object carries its model in a TournamentComponent or
 * ObjectHolderComponent. InitLists runs once, when the first non-null state arrives outside a
 * transport. It destroys and rebuilds every list and then subscribes OnNewBlock to model updates.
 * Each burst of updates is collapsed into one HandleBlock call at end of frame, which diffs ids
 * against parallel id lists, adds or destroys objects, swaps fresh models into the survivors and
 * flags the changed lists through MarkPropertyChanged. The service also keeps wallet settings in
 * PlayerPrefs in step with walletSettings, and maps authored candy and fighter types to chain ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TreatFighter.Authoring;
using EldeVia;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using Treatfighter;
using Treatfighter.Activities;
using Treatfighter.Models;
using ChimaeraPlatform;
using ChimaeraPlatform.Activities;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Utilities;
using ChimaeraWrapper;
using ChimaeraWrapper.Data;
using TreatFighterCalculator.Models;
using UniRx;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// Each GameObject list that gets diffed has a parallel id list, and the two must change together.
/// HandleBlock trusts the id list to decide what is new or gone. An object added or destroyed
/// without the matching id change would be duplicated or left behind on the next block.
/// </summary>
public class TreatfighterGameService
    : ChimaeraGameService<TreatfighterGame, TreatfighterGameState>, ITreatfighterGameService
{
    /// <summary>
    /// PlayerPrefs keys under which the wallet settings are stored. Renaming one leaves any value
    /// already saved under the old key unread.
    /// </summary>
    private const string KeyWalletUsername = "walletUsername";
    private const string KeyWalletPassword = "walletPassword";
    private const string KeyWalletHostUrl = "walletHostUrl";
    private const string KeyWalletCookiePath = "walletCookiePath";
    private const string KeyWalletUseCookie = "walletUseCookie";

    /// <summary>
    /// When true, HandleBlock and UpdateFightersForSale log how many items of each category they
    /// add and remove.
    /// </summary>
    public bool logAddRemoveActivity;

    /// <summary>
    /// Filled from serialized data. InitLists pairs each entry with a chain type by Name, so an
    /// authored entry whose name matches no chain type is never reachable by id.
    /// </summary>
    public List<AuthoredCandyType> CandyTypes;
    public List<AuthoredFighterType> FighterTypes;
    /// <summary>
    /// Keyed by chain id and filled only in InitLists. Entries are overwritten when the same id
    /// appears again, and are never removed.
    /// </summary>
    public Dictionary<int, AuthoredCandyType> IdToCandyType = new Dictionary<int, AuthoredCandyType>();
    public Dictionary<int, AuthoredFighterType> IdToFighterType = new Dictionary<int, AuthoredFighterType>();

    [SerializeField] private Color commonColor = Color.white;

    [SerializeField] private Color uncommonColor = Color.white;

    [SerializeField] private Color rareColor = Color.white;

    [SerializeField] private Color epicColor = Color.white;

    /// <summary>
    /// Scratch lists returned by AvailableTreatsGO and AvailableTreatsSalesGO. Every read clears
    /// and refills the same instance, so a caller holding an earlier result sees it change on the
    /// next read.
    /// </summary>
    private List<UnityEngine.GameObject> availableTreatsGO = new List<UnityEngine.GameObject>();
    private List<UnityEngine.GameObject> availableSalesTreatsGO = new List<UnityEngine.GameObject>();
    /// <summary>
    /// Id lists that run in parallel with the GameObject lists. They are null until InitLists
    /// creates them, so HandleBlock must not run before it.
    /// </summary>
    private List<int> openTournamentIds;
    private List<int> myTournamentIds;
    private List<int> fighterIds;
    private List<int> openExpeditionIds;
    private List<int> myExpeditionIds;
    private List<int> recipeIds;
    private List<int> candyIds;
    private List<int> fightersForSaleIds;
    private List<int> myFightersForSaleIds;
    private List<int> mySweetenersIds;
    private List<string> nameIds;
    /// <summary>
    /// Non-null while a deferred HandleBlock is pending. OnNewBlock uses it to collapse several
    /// model updates in one frame into a single refresh, and HandleBlock sets it back to null as
    /// its first step.
    /// </summary>
    private Coroutine handleBlockRoutine;

    /// <summary>
    /// Looks the service up through the Conductor on every access instead of caching it, and
    /// returns null while there is no Conductor instance.
    /// </summary>
    public static ITreatfighterGameService Instance
    {
        get
        {
            var conductor = Conductor.instance;
            if (conductor == null) return null;
            return conductor.GetLocalServiceByInterface<ITreatfighterGameService>();
        }
    }

    /// <summary>
    /// These are null before InitLists. InitLists replaces them with new lists, and after that
    /// HandleBlock changes them in place.
    /// </summary>
    public List<UnityEngine.GameObject> OpenTournamentsGO { get; private set; }
    public List<UnityEngine.GameObject> MyTournamentsGO { get; private set; }
    public List<UnityEngine.GameObject> TreatsGO { get; private set; }
    public List<UnityEngine.GameObject> OpenExpeditionsGO { get; private set; }
    public List<UnityEngine.GameObject> MyExpeditionsGO { get; private set; }
    public List<UnityEngine.GameObject> RecipesGO { get; private set; }
    public List<UnityEngine.GameObject> CandyGO { get; private set; }
    public List<UnityEngine.GameObject> CrystalBundlesGO { get; private set; }
    public List<UnityEngine.GameObject> FightersForSaleGO { get; private set; }
    public List<UnityEngine.GameObject> MyFightersForSaleGO { get; private set; }
    public List<UnityEngine.GameObject> GoodyBundlesGO { get; private set; }
    public List<UnityEngine.GameObject> GoodiesGO { get; private set; }
    public List<UnityEngine.GameObject> SweetenersGO { get; private set; }
    public List<UnityEngine.GameObject> MySweetenersGO { get; private set; }
    public List<UnityEngine.GameObject> LocalNames { get; private set; }

    public ChimaeraPlayer ChiPlayer => State.CurrentPlayer;
    public ChimaeraClientConfiguration ClientConfiguration => clientConfiguration;

    /// <summary>
    /// Filters TreatsGO down to fighters whose Status is Available. Every holder in TreatsGO is
    /// expected to hold a Fighter. Before InitLists, while TreatsGO is null, this returns the
    /// scratch list as it stands, which is empty then. The Contains check keeps an object that
    /// appears twice in TreatsGO from being listed twice.
    /// </summary>
    public List<UnityEngine.GameObject> AvailableTreatsGO
    {
        get
        {
            if (TreatsGO == null) return availableTreatsGO;

            availableTreatsGO.Clear();

            foreach (var treatGO in TreatsGO)
            {
                var holder = treatGO.GetComponent<ObjectHolderComponent>();
                var fighter = holder.Object as Fighter;

                if (fighter.Status != FighterStatus.Available) continue;

                if (!availableTreatsGO.Contains(treatGO)) availableTreatsGO.Add(treatGO);
            }

            return availableTreatsGO;
        }
    }

    /// <summary>
    /// Same filter as AvailableTreatsGO, but it also skips fighters marked IsAccountBound.
    /// </summary>
    public List<UnityEngine.GameObject> AvailableTreatsSalesGO
    {
        get
        {
            if (TreatsGO == null) return availableSalesTreatsGO;

            availableSalesTreatsGO.Clear();

            foreach (var treatGO in TreatsGO)
            {
                var holder = treatGO.GetComponent<ObjectHolderComponent>();
                var fighter = holder.Object as Fighter;

                if (fighter.Status != FighterStatus.Available || fighter.IsAccountBound) continue;

                if (!availableSalesTreatsGO.Contains(treatGO)) availableSalesTreatsGO.Add(treatGO);
            }

            return availableSalesTreatsGO;
        }
    }

    public Color CommonColor => commonColor;
    public Color UncommonColor => uncommonColor;
    public Color RareColor => rareColor;
    public Color EpicColor => epicColor;

    /// <summary>
    /// Reports Intro while there is no current player. The setter moves the inventory by a
    /// difference rather than by an absolute value: from 2 to 5 it increments by 3, and from 5 to 2
    /// it increments by -3. Setting the current value fires no event. The setter reads the
    /// inventory without the player check.
    /// </summary>
    public FTUEState FTUEState
    {
        get
        {
            if (ChiPlayer == null)
                return FTUEState.Intro;
            return State.CurrentPlayerInventory.FTUEState;
        }
        set
        {
            var current = State.CurrentPlayerInventory.FTUEState;
            if (value == current)
                return;
            State.CurrentPlayerInventory.IncrementFTUEState((int)value - (int)current);
            CATEventManager.FireGlobalEvent(gameObject, "FTUEStateUpdated", value);
        }
    }

    /// <summary>
    /// Each wallet property reads only PlayerPrefs, and returns an empty string if nothing was ever
    /// saved. Each setter saves the value and also pushes it into walletSettings, so the stored
    /// value and the running wallet agree.
    /// </summary>
    public string WalletUsername

    {
        get => PlayerPrefs.GetString(KeyWalletUsername, string.Empty);
        set
        {
            PlayerPrefs.SetString(KeyWalletUsername, value);
            walletSettings.username = value;
        }
    }

    public string WalletPassword
    {
        get => PlayerPrefs.GetString(KeyWalletPassword, string.Empty);
        set
        {
            PlayerPrefs.SetString(KeyWalletPassword, value);
            walletSettings.password = value;
        }
    }

    public string WalletHostUrl
    {
        get => PlayerPrefs.GetString(KeyWalletHostUrl, string.Empty);
        set
        {
            PlayerPrefs.SetString(KeyWalletHostUrl, value);
            walletSettings.host = value;
        }
    }

    /// <summary>
    /// Unlike the other wallet settings, the cookie path goes to WalletCookie.FolderPath and not to
    /// walletSettings.
    /// </summary>
    public string WalletCookiePath
    {
        get => PlayerPrefs.GetString(KeyWalletCookiePath, string.Empty);
        set {
            PlayerPrefs.SetString(KeyWalletCookiePath, value);
            ChimaeraPlatform.Utilities.WalletCookie.FolderPath = value;}
    }

    /// <summary>
    /// Stored as an int. A value that was never saved defaults to 1, and any nonzero value reads as
    /// true. The setter writes the inverse into forceUserCredentials: using the cookie means
    /// credentials are not forced.
    /// </summary>
    public bool UseCookie
    {
        get
        {
            var intVar = PlayerPrefs.GetInt(KeyWalletUseCookie, 1);
            return !(intVar == 0);
        }
        set
        {
            var intVar = 0;

            if (value) intVar = 1;

            PlayerPrefs.SetInt(KeyWalletUseCookie, intVar);

            walletSettings.forceUserCredentials = !value;
        }
    }

    /// <summary>
    /// Hooks the large-sync relays right away but holds back list building until a usable state
    /// exists.
    /// </summary>
    protected override void OnInitialize()
    {
        base.OnInitialize();
        Chimaera.OnLargeSyncStart += StartLargeSync;
        Chimaera.OnLargeSyncEnd += StopLargeSync;

        Application.targetFrameRate = 30;

        // SkipWhile drops null states and states that arrive during a transport. Take(1) then ends
        // the subscription after the first state that passes, so InitLists and the model-update
        // hook run exactly once. The hook is attached only after the lists exist, so HandleBlock
        // never sees null id lists.
        StateAsObservable()
            .SkipWhile(s => s == null || Chimaera.IsTransporting)
            .Take(1)
            .Subscribe(_ =>
            {
                Debug.Log("Starting Game.");
                InitLists();
                Chimaera.OnModelUpdated += OnNewBlock;
                // Settings never saved keep the ones the wallet was started with.
                UseCookie = !(PlayerPrefs.GetInt(KeyWalletUseCookie, walletSettings.forceUserCredentials ? 0 : 1) == 0);

                // Each setter is given the saved value, or the wallet's current value when none
                // was saved. On a first run this writes the wallet's startup settings into
                // PlayerPrefs. On later runs it pushes the saved settings into the wallet.
                WalletCookiePath = PlayerPrefs.GetString(KeyWalletCookiePath, ChimaeraPlatform.Utilities.WalletCookie.FolderPath);
                WalletUsername = PlayerPrefs.GetString(KeyWalletUsername, walletSettings.username);
                WalletPassword = PlayerPrefs.GetString(KeyWalletPassword, walletSettings.password);
                WalletHostUrl = PlayerPrefs.GetString(KeyWalletHostUrl, walletSettings.host);
            });
    }

    /// <summary>
    /// Fires the same FTUEStateUpdated event as the FTUEState setter, carrying the state returned
    /// by the reset.
    /// </summary>
    public FTUEState ResetFTUEState()
    {
        var result = State.CurrentPlayerInventory.ResetFTUEState();

        CATEventManager.FireGlobalEvent(gameObject, "FTUEStateUpdated", result);

        return result;
    }

    /// <summary>
    /// Relays the platform's sync start and end as global CAT events named after the platform
    /// events, passing the current State.
    /// </summary>
    private void StartLargeSync()
    {
        CATEventManager.FireGlobalEvent(gameObject, nameof(ChimaeraPlatform.Chimaera.OnLargeSyncStart), State);
    }

    private void StopLargeSync()
    {
        CATEventManager.FireGlobalEvent(gameObject, nameof(ChimaeraPlatform.Chimaera.OnLargeSyncEnd), State);
    }

    /// <summary>
    /// Creates one child object per non-null tournament and appends both the object and its id in
    /// the same step, which keeps the two lists aligned. Null entries are skipped with a warning.
    /// There is no duplicate check, so callers pass only tournaments not yet listed. Returns true
    /// if anything was added.
    /// </summary>
    private bool AddTournamentGOs(IEnumerable<ITournament> tournaments, List<UnityEngine.GameObject> goList,
        List<int> idList)
    {
        var dirty = false;
        foreach (var tournament in tournaments)
        {
            if (tournament == null)
            {
                Debug.LogWarning("AddTournamentGOs Tournament was null!");
                continue;
            }

            var tournamentGO = new UnityEngine.GameObject();
            tournamentGO.transform.parent = transform;

            var tournamentComponent = tournamentGO.AddComponent<TournamentComponent>();
            tournamentComponent.Tournament = tournament;
            tournamentGO.name = tournament.Name;
            goList.Add(tournamentGO);
            idList.Add(tournament.Id);
            dirty = true;
        }

        return dirty;
    }

    /// <summary>
    /// Generic form of AddTournamentGOs that stores the item in an ObjectHolderComponent. idList
    /// may be null for catalog lists that are never diffed, and in that case getId is not called.
    /// An exception from enumeration, getName or getId ends the loop and is logged, while items
    /// already added stay added and still count toward the result.
    /// </summary>
    private bool AddOtherGOs<T,I>(IEnumerable<T> items, List<UnityEngine.GameObject> goList,
        List<I> idList, Func<T,string> getName, Func<T,I> getId)
    {
        var dirty = false;
        try
        {
            foreach (var item in items)
            {
                if (item == null)
                {
                    Debug.LogWarning("AddOtherGOs " + typeof(T).Name + " item was null!");
                    continue;
                }

                var itemGO = new UnityEngine.GameObject();
                itemGO.transform.parent = transform;

                var holder = itemGO.AddComponent<ObjectHolderComponent>();
                holder.Object = item;
                itemGO.name = getName(item);
                goList.Add(itemGO);
                if (idList != null)
                    idList.Add(getId(item));
                dirty = true;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error while adding " + typeof(T).Name + "s to a list.");
            Debug.LogException(e);
        }

        return dirty;
    }

    /// <summary>
    /// Builds the id-to-type maps, then destroys and recreates every GameObject list and id list.
    /// The catalog lists (names, crystal bundles, goody bundles, goodies, sweeteners) are filled
    /// every time. The player lists are filled only when local names exist and a player is present.
    /// </summary>
    public void InitLists()
    {
        foreach (var candy in State.Candy)
        {
            // FirstOrDefault means that if two authored types share a name, the first in the
            // serialized list wins.
            var candyType = CandyTypes.FirstOrDefault(ct => ct.Name == candy.Name);
            if (candyType != null)
                IdToCandyType[candy.Id] = candyType;
        }

        foreach (var fighterType in State.FighterTypes)
        {
            var ft = FighterTypes.FirstOrDefault(ct => ct.Name == fighterType.Name);
            if (ft != null) IdToFighterType[fighterType.Id] = ft;
        }

        // Unity's Destroy takes effect after the current update loop. The old objects are
        // therefore gone before WaitToSendEvent fires, even though the new lists are filled in
        // this same call.
        if (OpenTournamentsGO != null) OpenTournamentsGO.ForEach(d => Destroy(d));
        OpenTournamentsGO = new List<UnityEngine.GameObject>();

        openTournamentIds = new List<int>();

        if (MyTournamentsGO != null) MyTournamentsGO.ForEach(d => Destroy(d));
        MyTournamentsGO = new List<UnityEngine.GameObject>();

        myTournamentIds = new List<int>();

        if (TreatsGO != null) TreatsGO.ForEach(d => Destroy(d));
        TreatsGO = new List<UnityEngine.GameObject>();
        fighterIds = new List<int>();

        if (OpenExpeditionsGO != null) OpenExpeditionsGO.ForEach(d => Destroy(d));
        OpenExpeditionsGO = new List<UnityEngine.GameObject>();

        openExpeditionIds = new List<int>();

        if (MyExpeditionsGO != null) MyExpeditionsGO.ForEach(d => Destroy(d));
        MyExpeditionsGO = new List<UnityEngine.GameObject>();

        myExpeditionIds = new List<int>();

        if (RecipesGO != null) RecipesGO.ForEach(d => Destroy(d));
        RecipesGO = new List<UnityEngine.GameObject>();

        recipeIds = new List<int>();

        if (CandyGO != null) CandyGO.ForEach(d => Destroy(d));
        CandyGO = new List<UnityEngine.GameObject>();

        candyIds = new List<int>();

        if (FightersForSaleGO != null) FightersForSaleGO.ForEach(d => Destroy(d));
        FightersForSaleGO = new List<UnityEngine.GameObject>();

        fightersForSaleIds = new List<int>();

        if (MyFightersForSaleGO != null) MyFightersForSaleGO.ForEach(d => Destroy(d));
        MyFightersForSaleGO = new List<UnityEngine.GameObject>();
        myFightersForSaleIds = new List<int>();

        if (MySweetenersGO != null) MySweetenersGO.ForEach(d => Destroy(d));
        MySweetenersGO = new List<UnityEngine.GameObject>();
        mySweetenersIds = new List<int>();

        // Local names are keyed by their Name string, so nameIds holds strings rather than ints.
        nameIds = new List<string>();

        if (LocalNames != null) LocalNames.ForEach(d => Destroy(d));
        LocalNames = new List<UnityEngine.GameObject>();

        AddOtherGOs(Chimaera.GetLocalNames(), LocalNames, nameIds,n=>n.Name,n=>n.Name);

        if (CrystalBundlesGO != null) CrystalBundlesGO.ForEach(d => Destroy(d));
        CrystalBundlesGO = new List<UnityEngine.GameObject>();

        // Crystal bundles get no id list, and the 0 returned by the id selector is never read. The
        // name is built from Quantity, so a quantity of 500 gives "Bundle 500 Crystals".
        AddOtherGOs(State.CrystalBundles, CrystalBundlesGO, null,c=>"Bundle " + c.Quantity + " Crystals",c=>0);


        if (GoodyBundlesGO != null) GoodyBundlesGO.ForEach(d => Destroy(d));
        GoodyBundlesGO = new List<UnityEngine.GameObject>();

        AddOtherGOs(State.GoodyBundles, GoodyBundlesGO, null,c=>c.Name,c=>c.Id);


        if (GoodiesGO != null) GoodiesGO.ForEach(d => Destroy(d));
        GoodiesGO = new List<UnityEngine.GameObject>();

        AddOtherGOs(State.Goodies, GoodiesGO, null,c=>c.Name,c=>c.Id);


        if (SweetenersGO != null) SweetenersGO.ForEach(d => Destroy(d));
        SweetenersGO = new List<UnityEngine.GameObject>();

        AddOtherGOs(State.Sweeteners, SweetenersGO, null,c=>c.Name,c=>c.Id);


        // HandleBlock uses the same gate. Player lists stay empty until both a player and at least
        // one local name exist.
        if (LocalNames.Count > 0 && ChiPlayer != null)
        {
            AddTournamentGOs(State.OpenTournaments, OpenTournamentsGO, openTournamentIds);
            AddTournamentGOs(State.CurrentPlayerInterestingTournaments, MyTournamentsGO, myTournamentIds);
            AddOtherGOs(State.CurrentPlayerFighters, TreatsGO, fighterIds,t=>t.Name,t=>t.Id);
            AddOtherGOs(State.OpenExpeditions, OpenExpeditionsGO, openExpeditionIds,e=>e.Name,e=>e.Id);
            AddOtherGOs(State.CurrentPlayerExpeditions, MyExpeditionsGO, myExpeditionIds,e=>e.Name,e=>e.Id);
            AddOtherGOs(State.CurrentPlayerInventory.GetRecipies(), RecipesGO, recipeIds,r=>r.Name,r=>r.Id);
            AddOtherGOs(State.CurrentPlayerInventory.GetCandy(), CandyGO, candyIds,c=>GetCandyName(c.CandyType),c=>c.Id);
            AddOtherGOs(State.FightersForSale, FightersForSaleGO, fightersForSaleIds,f=>"Fighter For Sale " + f.Fighter.Name,f=>f.Id);
            AddOtherGOs(State.CurrentPlayerFightersForSale, MyFightersForSaleGO, myFightersForSaleIds,f=>"Fighter For Sale " + f.Fighter.Name,f=>f.Id);
            AddOtherGOs(State.CurrentPlayerInventory.Sweeteners, MySweetenersGO, mySweetenersIds,s=>s.Name,s=>s.Id);
        }

        // Every list is flagged, including the two computed AvailableTreats views, because all of
        // them were replaced above.
        gameObject.MarkPropertyChanged(nameof(OpenTournamentsGO));
        gameObject.MarkPropertyChanged(nameof(MyTournamentsGO));
        gameObject.MarkPropertyChanged(nameof(OpenExpeditionsGO));
        gameObject.MarkPropertyChanged(nameof(MyExpeditionsGO));
        gameObject.MarkPropertyChanged(nameof(TreatsGO));
        gameObject.MarkPropertyChanged(nameof(AvailableTreatsGO));
        gameObject.MarkPropertyChanged(nameof(AvailableTreatsSalesGO));
        gameObject.MarkPropertyChanged(nameof(RecipesGO));
        gameObject.MarkPropertyChanged(nameof(CandyGO));
        gameObject.MarkPropertyChanged(nameof(FightersForSaleGO));
        gameObject.MarkPropertyChanged(nameof(MyFightersForSaleGO));
        gameObject.MarkPropertyChanged(nameof(CrystalBundlesGO));
        gameObject.MarkPropertyChanged(nameof(GoodyBundlesGO));
        gameObject.MarkPropertyChanged(nameof(GoodiesGO));
        gameObject.MarkPropertyChanged(nameof(SweetenersGO));
        gameObject.MarkPropertyChanged(nameof(MySweetenersGO));
        gameObject.MarkPropertyChanged(nameof(LocalNames));
        gameObject.MarkPropertyChanged(nameof(State));
        // GameReady waits for the end of the frame so listeners run after the Destroy calls above
        // have taken effect.
        StartCoroutine(WaitToSendEvent());
    }

    /// <summary>
    /// Fires GameReady with this service, then an OnBlock with the current block, so listeners get
    /// an initial block without waiting for the next model update.
    /// </summary>
    private IEnumerator WaitToSendEvent()
    {
        yield return new WaitForEndOfFrame();
        Debug.Log("Sending Game Ready!");

        CATEventManager.FireGlobalEvent(gameObject, "GameReady", this);
        CATEventManager.FireGlobalEvent(null, "OnBlock", State.CurrentBlock);
    }

    /// <summary>
    /// Several model updates within one frame start only one coroutine, because the field stays set
    /// until HandleBlock clears it.
    /// </summary>
    private void OnNewBlock()
    {
        if (handleBlockRoutine == null)
            handleBlockRoutine = StartCoroutine(DelayBlockHandle());
    }

    /// <summary>
    /// Waits until end of frame so every update from that frame is handled by a single pass.
    /// </summary>
    private IEnumerator DelayBlockHandle()
    {
        yield return new WaitForEndOfFrame();
        HandleBlock(null);
    }

    /// <summary>
    /// For each object, removes it from the list, drops its tournament id and destroys it.
    /// List.Remove drops only the first matching id. Returns true if anything was removed.
    /// </summary>
    private bool RemoveTournamentGOs(List<UnityEngine.GameObject> toRemove, List<UnityEngine.GameObject> tournaments,
        List<int> ids)
    {
        var dirty = false;
        foreach (var td in toRemove)
        {
            tournaments.Remove(td);
            ids.Remove(td.GetComponent<TournamentComponent>().Tournament.Id);
            Destroy(td);
            dirty = true;
        }

        return dirty;
    }

    /// <summary>
    /// Keeps each object but swaps in the tournament with the same id from the fresh snapshot, so
    /// listeners holding the object see current data. The search is a nested loop over both lists.
    /// An object with no match keeps its old tournament and logs a warning. Callers run this after
    /// adding and removing, so the counts normally match.
    /// </summary>
    private void UpdateTournamentGOs(List<ITournament> tournaments, List<UnityEngine.GameObject> goList)
    {
        if (tournaments.Count != goList.Count) Debug.LogWarning("List size mismatch refreshing Tournaments. Got " + tournaments.Count + " expected " + goList.Count);

        for (var i = 0; i < goList.Count; i++)
        {
            var tnGO = goList[i];
            var component = tnGO.GetComponent<TournamentComponent>();
            var dirty = false;

            for (var j = 0; j < tournaments.Count; j++)
            {
                var tn = tournaments[j];
                if (component.Tournament.Id == tn.Id)
                {
                    component.Tournament = tn;
                    dirty = true;
                    break;
                }
            }

            if (!dirty)
            {
                Debug.LogWarning("Missing tournament " + component.Tournament.Id);
                continue;
            }
        }
    }
    /// <summary>
    /// Generic form of RemoveTournamentGOs. getId reads the id back from the held object, so it
    /// must match the key used when the object was added.
    /// </summary>
    private bool RemoveOtherGOs<T>(List<UnityEngine.GameObject> toRemove, List<UnityEngine.GameObject> items, List<T> idList,Func<UnityEngine.GameObject,T> getId)
    {
        var dirty = false;
        foreach (var fd in toRemove)
        {
            items.Remove(fd);
            idList.Remove(getId(fd));
            Destroy(fd);
            dirty = true;
        }

        return dirty;
    }
    /// <summary>
    /// Uses the same replace-by-id scheme as UpdateTournamentGOs, comparing ids with Equals so it
    /// works for both int and string keys. The held object is cast straight to T, so every holder
    /// in goList must hold a T.
    /// </summary>
    private void UpdateOtherGOs<T, I>(List<T> items, List<UnityEngine.GameObject> goList, Func<T,string> getName, Func<T,I> getId)
    {
        if (items.Count != goList.Count) Debug.LogWarning("List size mismatch refreshing " + typeof(T).Name + ". Got " + items.Count + " expected " + goList.Count);

        for (var i = 0; i < goList.Count; i++)
        {
            var ih = goList[i].GetComponent<ObjectHolderComponent>();
            var existingItem = (T)ih.Object;
            var existingItemId = getId(existingItem);
            var dirty = false;

            for (var j = 0; j < items.Count; j++)
            {
                var item = items[j];
                if (getId(item).Equals(existingItemId))
                {
                    ih.Object = item;
                    dirty = true;
                    break;
                }
            }

            if (!dirty)
            {
                Debug.LogWarning("Missing " + typeof(T).Name + " " + existingItemId);
                continue;
            }
        }
    }

    /// <summary>
    /// Runs HandleBlock at once rather than at end of frame. A deferred refresh that is already
    /// pending still runs later, because HandleBlock only clears the field.
    /// </summary>
    public void UpdateData()
    {
        HandleBlock();
    }

    /// <summary>
    /// For every category, the same steps run in order: snapshot the state, take the ids added and
    /// removed relative to the id list, add the objects that are new, remove the objects that are
    /// gone, then refresh the survivors. At the end, only the lists that changed are flagged, while
    /// State and OnBlock are sent on every call.
    /// </summary>
    private void HandleBlock(object[] parms = null)
    {
        var openDirty = false;
        var myDirty = false;
        var myTreatsDirty = false;
        var openExpeditionsDirty = false;
        var myExpeditionsDirty = false;
        var recipeDirty = false;
        var mySweetenerDirty = false;
        var localNamesDirty = false;
        handleBlockRoutine = null;
        #region Local Names

        // With no names listed yet, everything is added and nothing needs to be removed or
        // refreshed.
        if (LocalNames.Count == 0)
        {
            AddOtherGOs(Chimaera.GetLocalNames(), LocalNames, nameIds,n=>n.Name,n=>n.Name);
        }
        else
        {
            // ToList takes a snapshot, so every diff below sees one consistent set of names.
            IEnumerable<ChimaeraName> localNames = Chimaera.GetLocalNames().ToList();
            var localNamesList = new List<ChimaeraName>(localNames);
            var localNameStrings = localNames.Select(n => n.Name);
            var addedNames = localNameStrings.Except(nameIds);
            var removedNames = nameIds.Except(localNameStrings);

            localNames = localNames.Where(n => addedNames.Contains(n.Name));
            // Copied into a List before RemoveOtherGOs changes LocalNames. Otherwise the Where
            // query would still be enumerating LocalNames while it was being modified.
            var localNameGoesToRemove =
                new List<UnityEngine.GameObject>(LocalNames.Where(go =>
                    removedNames.Contains((go.GetComponent<ObjectHolderComponent>().Object as ChimaeraName).Name)));

            localNamesDirty = AddOtherGOs(localNames, LocalNames, nameIds,n=>n.Name,n=>n.Name);

            if (RemoveOtherGOs(localNameGoesToRemove, LocalNames, nameIds,go=>(go.GetComponent<ObjectHolderComponent>().Object as ChimaeraName).Name)) localNamesDirty = true;

            // Replaces each held ChimaeraName with the fresh instance of the same name.
            UpdateOtherGOs(localNamesList, LocalNames,(ChimaeraName e)=>e.Name, (ChimaeraName e)=>e.Name);

            if (logAddRemoveActivity)
            {
                if(localNames.Count() > 0)
                    Debug.Log("Adding " + localNames.Count() + " Local Names");
                if(localNameGoesToRemove.Count > 0)
                    Debug.Log("Removing " + localNameGoesToRemove.Count + " Local Names");
            }
        }
        #endregion
        // The same gate as in InitLists: without local names or a player, only the names above are
        // kept current.
        if (LocalNames.Count > 0 && ChiPlayer != null)
        {
            #region Tournaments
            // Snapshot taken with ToList. Except and Where are lazy, so each Contains check
            // re-runs Except against openTournamentIds as it is at that moment. While
            // AddTournamentGOs adds ids, a repeated id later in the snapshot therefore counts as
            // already present and gets only one object.
            IEnumerable<ITournament> newOpenTournaments = State.OpenTournaments.ToList().AsEnumerable();
            var openTournamentsList = new List<ITournament>(newOpenTournaments);
            var newOpenTournamentTournaments = newOpenTournaments.Select(t => t.Id);
            var addedOpenTournaments = newOpenTournamentTournaments.Except(openTournamentIds);
            var removedOpenTournaments = openTournamentIds.Except(newOpenTournamentTournaments);

            newOpenTournaments = newOpenTournaments.Where(t => addedOpenTournaments.Contains(t.Id));

            // Materialized before the add and remove calls run, because RemoveTournamentGOs
            // changes OpenTournamentsGO during its loop.
            var tournamentGoesToRemove =
                new List<UnityEngine.GameObject>(OpenTournamentsGO.Where(go =>
                    removedOpenTournaments.Contains(go.GetComponent<TournamentComponent>().Tournament.Id)));

            if (logAddRemoveActivity)
                Debug.Log("Adding " + newOpenTournaments.Count() + " open tournaments!");
            openDirty = AddTournamentGOs(newOpenTournaments, OpenTournamentsGO, openTournamentIds);

            if (logAddRemoveActivity)
                Debug.Log("Removing " + tournamentGoesToRemove.Count() + " open tournaments!");
            if (RemoveTournamentGOs(tournamentGoesToRemove, OpenTournamentsGO, openTournamentIds)) openDirty = true;

            IEnumerable<ITournament> newMyTournaments =
                State.CurrentPlayerInterestingTournaments.ToList().AsEnumerable();
            var myTournamentsList = new List<ITournament>(newMyTournaments);
            var newMyTournamentTournaments = newMyTournaments.Select(t => t.Id); ;
            var addedMyTournaments = newMyTournamentTournaments.Except(myTournamentIds);
            var removedMyTournaments = myTournamentIds.Except(newMyTournamentTournaments);

            newMyTournaments = newMyTournaments.Where(t => addedMyTournaments.Contains(t.Id));

            var myTournamentGoesToRemove =
                new List<UnityEngine.GameObject>(MyTournamentsGO.Where(go =>
                    removedMyTournaments.Contains(go.GetComponent<TournamentComponent>().Tournament.Id)));

            if (logAddRemoveActivity)
                Debug.Log("Adding " + newMyTournaments.Count() + " my tournaments!");
            myDirty = AddTournamentGOs(newMyTournaments, MyTournamentsGO, myTournamentIds);

            if (logAddRemoveActivity)
                Debug.Log("Removing " + myTournamentGoesToRemove.Count() + " my tournaments!");
            if (RemoveTournamentGOs(myTournamentGoesToRemove, MyTournamentsGO, myTournamentIds)) myDirty = true;

            // The refresh runs after adding and removing so each object pairs with a tournament in
            // the same snapshot.
            UpdateTournamentGOs(openTournamentsList, OpenTournamentsGO);
            UpdateTournamentGOs(myTournamentsList, MyTournamentsGO);
            #endregion
            #region Fighters

            // Fighters follow the same pattern. The removal set is built after the add, and that
            // is harmless: the ids just added are all in newMyTreatsIds and so never count as
            // removed.
            IEnumerable<Fighter> newMyTreatsList = State.CurrentPlayerFighters.ToList().AsEnumerable();
            var newMyTreatsIds = newMyTreatsList.Select(t => t.Id);
            var addedMyTreats = newMyTreatsIds.Except(fighterIds);
            var removedMyTreats = fighterIds.Except(newMyTreatsIds);

            newMyTreatsList = newMyTreatsList.Where(t => addedMyTreats.Contains(t.Id));

            if (logAddRemoveActivity)
                Debug.Log("Adding " + newMyTreatsList.Count() + " fighteres!");
            myTreatsDirty = AddOtherGOs(newMyTreatsList, TreatsGO, fighterIds,t=>t.Name,t=>t.Id);

            var myTreatGoesToRemove =
                new List<UnityEngine.GameObject>(TreatsGO.Where(go =>
                    removedMyTreats.Contains((go.GetComponent<ObjectHolderComponent>().Object as Fighter).Id)));

            if (logAddRemoveActivity)
                Debug.Log("Removing " + myTreatGoesToRemove.Count() + " fighters!");
            if (RemoveOtherGOs(myTreatGoesToRemove, TreatsGO, fighterIds,go=>(go.GetComponent<ObjectHolderComponent>().Object as Fighter).Id)) myTreatsDirty = true;

            // The refresh reads CurrentPlayerFighters again instead of reusing the snapshot taken
            // above.
            var newTreatsThatStay = new List<Fighter>(State.CurrentPlayerFighters);

            UpdateOtherGOs(newTreatsThatStay, TreatsGO,(Fighter t) => t.Name, (Fighter t) => t.Id);

            #endregion
            #region Expeditions
            // Expeditions use the same diff. The refresh for both expedition lists waits until
            // both have been added to and removed from.
            IEnumerable<IExpedition> newOpenExpedition = State.OpenExpeditions.ToList().AsEnumerable();
            var openExpeditionList = new List<IExpedition>(newOpenExpedition);
            var newOpenExpeditionIds = newOpenExpedition.Select(t => t.Id);
            var addedOpenExpeditions = newOpenExpeditionIds.Except(openExpeditionIds);
            var removedOpenExpeditions = openExpeditionIds.Except(newOpenExpeditionIds);

            newOpenExpedition = newOpenExpedition.Where(t => addedOpenExpeditions.Contains(t.Id));

            var openExpeditionToRemove =
                new List<UnityEngine.GameObject>(OpenExpeditionsGO.Where(go =>
                    removedOpenExpeditions.Contains(
                        (go.GetComponent<ObjectHolderComponent>().Object as IExpedition).Id)));

            if (logAddRemoveActivity)
                Debug.Log("Adding " + newOpenExpedition.Count() + " open expeditions!");
            openExpeditionsDirty = AddOtherGOs(newOpenExpedition, OpenExpeditionsGO, openExpeditionIds,e=>e.Name,e=>e.Id);

            if (logAddRemoveActivity)
                Debug.Log("Removing " + openExpeditionToRemove.Count() + " open expeditions!");
            if (RemoveOtherGOs(openExpeditionToRemove, OpenExpeditionsGO, openExpeditionIds,go=>(go.GetComponent<ObjectHolderComponent>().Object as IExpedition).Id)) openExpeditionsDirty = true;

            IEnumerable<ExpeditionInstance> newMyExpedition = State.CurrentPlayerExpeditions.ToList().AsEnumerable();
            var myExpeditionList = newMyExpedition.ToList();
            var newMyExpeditionIds = newMyExpedition.Select(t => t.Id);
            var addedMyExpeditions = newMyExpeditionIds.Except(myExpeditionIds);
            var removedMyExpeditions = myExpeditionIds.Except(newMyExpeditionIds);

            newMyExpedition = newMyExpedition.Where(t => addedMyExpeditions.Contains(t.Id));

            var myExpeditionToRemove =
                new List<UnityEngine.GameObject>(MyExpeditionsGO.Where(go =>
                    removedMyExpeditions.Contains(
                        (go.GetComponent<ObjectHolderComponent>().Object as IExpedition).Id)));

            if (logAddRemoveActivity)
                Debug.Log("Adding " + newMyExpedition.Count() + " my expeditions!");
            myExpeditionsDirty = AddOtherGOs(newMyExpedition, MyExpeditionsGO, myExpeditionIds,e=>e.Name,e=>e.Id);

            if (logAddRemoveActivity)
                Debug.Log("Removing " + myExpeditionToRemove.Count() + " my expeditions!");
            if (RemoveOtherGOs(myExpeditionToRemove, MyExpeditionsGO, myExpeditionIds,go=>(go.GetComponent<ObjectHolderComponent>().Object as IExpedition).Id)) myExpeditionsDirty = true;

            UpdateOtherGOs(openExpeditionList, OpenExpeditionsGO,e=>e.Name,e=>e.Id);
            UpdateOtherGOs(myExpeditionList, MyExpeditionsGO,e=>e.Name,e=>e.Id);

            #endregion
            #region Recipes

            // Recipes and candy share this region. Both are diffed against the inventory, and both
            // are refreshed together after their adds and removes.
            IEnumerable<RecipeInstance> newRecipes =
                State.CurrentPlayerInventory.GetRecipies()
                    .ToList().AsEnumerable();
            var recipesList = new List<RecipeInstance>(newRecipes);
            var newRecipeIds = newRecipes.Select(r => r.Id);
            var addedRecipes = newRecipeIds.Except(recipeIds);
            var removedRecipes = recipeIds.Except(newRecipeIds);

            newRecipes =
                newRecipes.Where(r => addedRecipes.Contains(r.Id));

            var recipeGoesToRemove =
                new List<UnityEngine.GameObject>(RecipesGO.Where(go =>
                    removedRecipes.Contains(
                        (go.GetComponent<ObjectHolderComponent>().Object as RecipeInstance).Id)));

            if (logAddRemoveActivity)
                Debug.Log("Adding " + newRecipes.Count() + " recipes!");
            recipeDirty = AddOtherGOs(newRecipes, RecipesGO, recipeIds,r=>r.Name,r=>r.Id);

            if (logAddRemoveActivity)
                Debug.Log("Removing " + recipeGoesToRemove.Count() + " Reciped!");
            if (RemoveOtherGOs(recipeGoesToRemove, RecipesGO, recipeIds,go=>(go.GetComponent<ObjectHolderComponent>().Object as RecipeInstance).Id)) recipeDirty = true;

            IEnumerable<CandyInstance> newCandy =
                State.CurrentPlayerInventory.GetCandy()
                    .ToList().AsEnumerable();
            var candyList = new List<CandyInstance>(newCandy);
            var newCandyIds = newCandy.Select(c => c.Id);
            var addedCandy = newCandyIds.Except(candyIds);
            var removedCandy = candyIds.Except(newCandyIds);

            newCandy = newCandy.Where(c => addedCandy.Contains(c.Id));

            var candyGoesToRemove =
                new List<UnityEngine.GameObject>(CandyGO.Where(go =>
                    removedCandy.Contains((go.GetComponent<ObjectHolderComponent>().Object as CandyInstance).Id)));

            if (logAddRemoveActivity)
                Debug.Log("Adding " + newCandy.Count() + " candy!");
            // Candy objects are named through GetCandyName, which falls back to "Candy" for ids
            // not in IdToCandyType.
            var candyDirty = AddOtherGOs(newCandy, CandyGO, candyIds,r=>GetCandyName(r.CandyType),r=>r.Id);

            if (logAddRemoveActivity)
                Debug.Log("Removing " + candyGoesToRemove.Count() + " candy!");
            if (RemoveOtherGOs(candyGoesToRemove, CandyGO, candyIds,go=>(go.GetComponent<ObjectHolderComponent>().Object as CandyInstance).Id))
                candyDirty = true;

            UpdateOtherGOs(recipesList, RecipesGO, r=>r.Name, r=>r.Id);
            UpdateOtherGOs(candyList,CandyGO,c=>c.Candy.Name,r=>r.Id);

            #endregion
            // The sale listings are refreshed on every gated block. UpdateFightersForSale flags
            // its own lists and State regardless of whether anything changed.
            UpdateFightersForSale();
            #region Sweeteners

            // Sweeteners owned by the player are diffed here. The catalog list SweetenersGO is
            // built only in InitLists.
            IEnumerable<SweetenerInstance> newSweeteners =
                State.CurrentPlayerInventory.Sweeteners.ToList().AsEnumerable();
            var mySweetenersList = new List<SweetenerInstance>(newSweeteners);
            var newSweetenersIds = newSweeteners.Select(t => t.Id);
            var addedMySweeteners = newSweetenersIds.Except(mySweetenersIds);
            var removedMySweeteners = mySweetenersIds.Except(newSweetenersIds);

            newSweeteners =
                newSweeteners.Where(t => addedMySweeteners.Contains(t.Id));

            var mySweetenerGoesToRemove =
                new List<UnityEngine.GameObject>(MySweetenersGO.Where(go =>
                    removedMySweeteners.Contains(
                        (go.GetComponent<ObjectHolderComponent>().Object as SweetenerInstance).Id)));

            if (logAddRemoveActivity)
                Debug.Log("Adding " + newSweeteners.Count() + " my sweeteners");
            mySweetenerDirty = AddOtherGOs(newSweeteners, MySweetenersGO, mySweetenersIds,s=>s.Name,s=>s.Id);

            if (logAddRemoveActivity)
                Debug.Log("Removing " + mySweetenerGoesToRemove.Count() + " my sweeteners");
            if (RemoveOtherGOs(mySweetenerGoesToRemove, MySweetenersGO, mySweetenersIds,go=>(go.GetComponent<ObjectHolderComponent>().Object as SweetenerInstance).Id))
                mySweetenerDirty = true;

            UpdateOtherGOs(mySweetenersList, MySweetenersGO, s=>s.Name,s=>s.Id);

            #endregion
            #region Notifications

            // State is flagged on every gated block. Each list is flagged only when an add or
            // remove changed it, and a refresh alone does not count.
            gameObject.MarkPropertyChanged(nameof(State));

            if (localNamesDirty)
                gameObject.MarkPropertyChanged(nameof(LocalNames));
            if (openDirty)
                gameObject.MarkPropertyChanged(nameof(OpenTournamentsGO));
            if (myDirty)
                gameObject.MarkPropertyChanged(nameof(MyTournamentsGO));
            if (openExpeditionsDirty)
                gameObject.MarkPropertyChanged(nameof(OpenExpeditionsGO));
            if (myExpeditionsDirty)
                gameObject.MarkPropertyChanged(nameof(MyExpeditionsGO));
            if (recipeDirty)
                gameObject.MarkPropertyChanged(nameof(RecipesGO));
            if (candyDirty)
                gameObject.MarkPropertyChanged(nameof(CandyGO));
            if (mySweetenerDirty)
                gameObject.MarkPropertyChanged(nameof(MySweetenersGO));
            // The two AvailableTreats views are computed from TreatsGO, so they are flagged
            // whenever TreatsGO changes.
            if (myTreatsDirty)
            {
                gameObject.MarkPropertyChanged(nameof(TreatsGO));
                gameObject.MarkPropertyChanged(nameof(AvailableTreatsGO));
                gameObject.MarkPropertyChanged(nameof(AvailableTreatsSalesGO));
            }

            #endregion
        }

        // Runs every tenth block height, for example 120 but not 125, and also at height 0. It is
        // outside the player gate. The hash fields are sent only when a hash exists, and the
        // combined field reads like "120 - " followed by the hash.
        if (Chimaera.CurrentBlockHeight % 10 == 0)
        {
            // Send hash report
            var hash = State.LastDatabaseHash;
            var eventData = new Dictionary<string, object>();
            eventData["treatfighter.block"] = Chimaera.CurrentBlockHeight;
            if (hash != null)
            {
                eventData["treatfighter.hash"] = hash.Hash;
                eventData["treatfighter.combined"] = Chimaera.CurrentBlockHeight + " - " + hash.Hash;
            }

            AnalyticsEvent.Custom("DatabaseHash", eventData);
        }
        // Sent on every call, with a null sender, after all lists have been brought up to date.
        CATEventManager.FireGlobalEvent(null, "OnBlock", State.CurrentBlock);
    }

    /// <summary>
    /// Diffs the market listings and the player's own listings with the same add, remove and
    /// refresh steps. Unlike HandleBlock, it reads State directly and does not take a ToList
    /// snapshot. Called directly, it has no local-name or player gate, and it always flags both
    /// lists and State.
    /// </summary>
    public void UpdateFightersForSale()
    {

        #region Fighters For Sale

        IEnumerable<FighterForSale> newFightersForSales = State.FightersForSale;
        var fightersForSaleList = new List<FighterForSale>(newFightersForSales);
        var newFightersForSaleIds = newFightersForSales.Select(t => t.Id);
        var addedFightersForSale = newFightersForSaleIds.Except(fightersForSaleIds);
        var removedFightersForSale = fightersForSaleIds.Except(newFightersForSaleIds);

        newFightersForSales = newFightersForSales.Where(t => addedFightersForSale.Contains(t.Id));

        // Materialized into a List because RemoveOtherGOs changes FightersForSaleGO while it
        // loops.
        var fightersForSaleGoesToRemove =
            new List<UnityEngine.GameObject>(FightersForSaleGO.Where(go =>
                removedFightersForSale.Contains(
                    (go.GetComponent<ObjectHolderComponent>().Object as FighterForSale).Id)));

        if (logAddRemoveActivity)
            Debug.Log("Adding " + newFightersForSales.Count() + " fighters for sale!");
        AddOtherGOs(newFightersForSales, FightersForSaleGO, fightersForSaleIds,e=>"Fighter For Sale " + e.Fighter.Name,e=>e.Id);

        if (logAddRemoveActivity)
            Debug.Log("Removing " + fightersForSaleGoesToRemove.Count() + " fighters for sale!");
        RemoveOtherGOs(fightersForSaleGoesToRemove, FightersForSaleGO, fightersForSaleIds,go=>(go.GetComponent<ObjectHolderComponent>().Object as FighterForSale).Id);

        UpdateOtherGOs(fightersForSaleList, FightersForSaleGO, f=>"Fighter For Sale " + f.Fighter.Name,f=>f.Id);
        
        IEnumerable<FighterForSale> newMyFightersForSales =
            State.CurrentPlayerFightersForSale;
        var myFightersForSaleList = new List<FighterForSale>(newMyFightersForSales);
        var newMyFightersForSaleIds = newMyFightersForSales.Select(t => t.Id);
        var addedMyFightersForSale = newMyFightersForSaleIds.Except(myFightersForSaleIds);
        var removedMyFightersForSale = myFightersForSaleIds.Except(newMyFightersForSaleIds);

        newMyFightersForSales = newMyFightersForSales.Where(t => addedMyFightersForSale.Contains(t.Id));

        var myFightersForSaleGoesToRemove =
            new List<UnityEngine.GameObject>(MyFightersForSaleGO.Where(go =>
                removedMyFightersForSale.Contains(
                    (go.GetComponent<ObjectHolderComponent>().Object as FighterForSale).Id)));

        if (logAddRemoveActivity)
            Debug.Log("Adding " + newMyFightersForSales.Count() + " my fighters for sale!");
        AddOtherGOs(newMyFightersForSales, MyFightersForSaleGO, myFightersForSaleIds,e=>"Fighter For Sale " + e.Fighter.Name,e=>e.Id);

        if (logAddRemoveActivity)
            Debug.Log("Removing " + myFightersForSaleGoesToRemove.Count() + " my fighters for sale!");
        RemoveOtherGOs(myFightersForSaleGoesToRemove, MyFightersForSaleGO, myFightersForSaleIds,go=>(go.GetComponent<ObjectHolderComponent>().Object as FighterForSale).Id);
        
        UpdateOtherGOs(myFightersForSaleList, MyFightersForSaleGO, f=>"Fighter For Sale " + f.Fighter.Name,f=>f.Id);

        #endregion
        gameObject.MarkPropertyChanged(nameof(FightersForSaleGO));
        gameObject.MarkPropertyChanged(nameof(MyFightersForSaleGO));
        gameObject.MarkPropertyChanged(nameof(State));
    }
    /// <summary>
    /// Checks only the map filled by InitLists, so ids seen after that return false.
    /// </summary>
    public bool HasCandyType(int candy)
    {
        if (IdToCandyType.ContainsKey(candy)) return true;

        return  false;
    }
    /// <summary>
    /// Returns null for an unknown id instead of throwing.
    /// </summary>
    public Sprite GetCandyIcon(int candy)
    {
        if (!HasCandyType(candy)) return null;

        return IdToCandyType[candy].sprite;
    }
    public AuthoredCandyType GetCandyType(int candy)
    {
        if (!HasCandyType(candy)) return null;

        return IdToCandyType[candy];
    }
    /// <summary>
    /// Falls back to the literal "Candy" and logs a warning when the id is unknown. This keeps
    /// object naming from failing on an unmapped candy.
    /// </summary>
    public string GetCandyName(int candy)
    {
        if (!HasCandyType(candy))
        {
            Debug.LogWarning("Missing candy! " + candy);
            return "Candy";
        }

        return IdToCandyType[candy].Name;
    }

    /// <summary>
    /// Unlike the candy lookups, this uses the indexer directly, so an unknown id throws
    /// KeyNotFoundException.
    /// </summary>
    public AuthoredFighterType GetFighterType(int ftid)
    {
        return IdToFighterType[ftid];
    }

    /// <summary>
    /// Reverse lookup by Name through a linear scan of the keys. When nothing matches,
    /// FirstOrDefault returns 0, the default int.
    /// </summary>
    public int GetFighterTypeId(AuthoredFighterType ft)
    {
        return IdToFighterType.Keys.FirstOrDefault(k => IdToFighterType[k].Name == ft.Name);
    }
}
