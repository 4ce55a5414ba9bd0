/*
 * Wraps game model objects for data binding. An ObjectHolderComponent carries one Object, and most
 * of its properties first check that Object's runtime type. If the check passes, they lazily build
 * child GameObjects under this transform, each with its own ObjectHolderComponent holding one
 * sub-item, so bindings can drill down level by level. Built children stay cached in fields until
 * Reset destroys them, clears the caches and re-announces every property through FireAllEvents; a
 * global "OnBlock" event also triggers Reset. CandyAmount and MoveAmount carry counted items for
 * those children, and the two serializable classes expose a tournament and an FTUE state as CAT
 * values.
 */
using System;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform.Models;
using Treatfighter.Activities;
using Treatfighter.Models;
using TreatFighterCalculator.Models;
using EldeVia.CAT.Extensions;
using Fighter = Treatfighter.Models.Fighter;
using TreatFighter.Authoring;

/// <summary>
/// Pairs a candy type id with an amount and keeps the resolved authored candy beside it, so bound
/// views can show the candy's name.
/// </summary>
public class CandyAmount {
    public int CandyType;
    public AuthoredCandyType Candy;
    public int Amount;

    public CandyAmount(int type, int amt)
    {
        CandyType = type;
        // The candy is looked up in TreatfighterGameService.Instance when the object is built, so
        // the service instance must exist before any CandyAmount is created.
        Candy = TreatfighterGameService.Instance.GetCandyType(type);
        Amount = amt;
    }
}

/// <summary>
/// A move together with how many times it occurs; FighterResultMoves builds these by grouping a
/// result's moves.
/// </summary>
public class MoveAmount {
    public FighterMoveBlueprint Move;
    public int Amount;

    public MoveAmount(FighterMoveBlueprint move, int amount) {
        Move = move;
        Amount = amount;
    }
}

//Binding Managers
public class ObjectHolderComponent : CATEventManager {
    /// <summary>
    /// The payload every property inspects; which properties return data depends on its runtime
    /// type, for example a RecipeInstance feeds RecipeMoves, RecipeIngredients and CookedFighter,
    /// while the others return null.
    /// </summary>
    public object Object;
    public CollapsedListItem ListItem;
    /// <summary>
    /// Child caches. recipeMoves, candyRewards and recipeIngredients are each shared by several
    /// properties; only the property whose type check matches the current Object can fill them.
    /// </summary>
    List<GameObject> recipeRewards;
    List<GameObject> candyRewards;
    List<GameObject> recipeMoves;
    List<GameObject> recipeIngredients;
    List<GameObject> goodyBundleItems;
    List<GameObject> rewardChoices;
    List<GameObject> armorRewards;

    /// <summary>
    /// Single-child caches; sweetenedFighter points at an object owned by the game service's
    /// TreatsGO list rather than one created here.
    /// </summary>
    GameObject cookedFighter;
    GameObject sweetenedFighter;
    GameObject deconstruction;
    GameObject recipe;

    /// <summary>
    /// Destroys every GameObject in a cache list; an unbuilt (null) cache is skipped.
    /// </summary>
    private void DestroyGOs(List<GameObject> lst) {
        if (lst == null) return;
        for (int i = 0; i < lst.Count; i++) {
            Destroy(lst[i]);
        }
    }

    /// <summary>
    /// Destroys the children this component built, then nulls every cache so the next property read
    /// rebuilds from the current Object. Object itself is kept.
    /// </summary>
    public void Reset() {
        DestroyGOs(recipeRewards);
        DestroyGOs(candyRewards);
        DestroyGOs(recipeMoves);
        DestroyGOs(recipeIngredients);
        DestroyGOs(goodyBundleItems);
        DestroyGOs(rewardChoices);
        DestroyGOs(armorRewards);
        if(cookedFighter != null)
            Destroy(cookedFighter);
        if(deconstruction != null)
            Destroy(deconstruction);
        if(recipe != null)
            Destroy(recipe);
        recipeRewards = null;
        candyRewards = null;
        recipeMoves = null;
        recipeIngredients = null;
        goodyBundleItems = null;
        rewardChoices = null;
        armorRewards = null;
        cookedFighter = null;
        // sweetenedFighter is only forgotten, not destroyed, because it comes from the service's
        // TreatsGO list and is not a child of this component.
        sweetenedFighter = null;
        deconstruction = null;
        recipe = null;
        // Announces every property after the caches are cleared, so bindings re-read and get
        // freshly built children.
        FireAllEvents();
    }

    public List<GameObject> GoodyBundleItems {
        get {
            GoodyBundle bundle = Object as GoodyBundle;
            if (bundle == null) {
                // Unlike the other getters, this one logs a warning when Object has a different
                // type.
                Debug.LogWarning("This wasn't a GoodyBundle " + name);
                return null;
            }
            if (goodyBundleItems != null)
                return goodyBundleItems;
            goodyBundleItems = new List<GameObject>();
            foreach (var goody in bundle.BundledGoodies) {
                GameObject item = new GameObject(goody.Goody.Name, typeof(ObjectHolderComponent));
                item.GetComponent<ObjectHolderComponent>().Object = goody;
                item.transform.parent = transform;
                goodyBundleItems.Add(item);
            }
            return goodyBundleItems;
        }
    }

    public List<GameObject> RecipeRewards {
        get {
            var ex = Object as IExpedition;
            if ( ex == null )
                return null;
            if ( recipeRewards != null )
                return recipeRewards;
            recipeRewards = new List<GameObject> ();
            var rewards = ex.RecipeRewards;
            // When the expedition has no reward list, an empty list is cached, so later reads
            // return it without asking the expedition again.
            if ( rewards == null )
                return recipeRewards;
            foreach ( var reward in rewards ) {
                if ( reward == null )
                    continue;
                GameObject rewardItem = new GameObject ("Recipe Reward " + reward.Id, typeof(ObjectHolderComponent));
                rewardItem.GetComponent<ObjectHolderComponent>().Object = reward;
                rewardItem.transform.parent = transform;
                recipeRewards.Add (rewardItem);

            }
            return recipeRewards;
        }
    }

    public List<GameObject> CandyRewards {
        get {
            var ex = Object as IExpedition;
            if ( ex == null )
                return null;

            if ( candyRewards != null )
                return candyRewards;
            candyRewards = new List<GameObject> ();
            var rewards = ex.CandyRewards;
            if ( rewards == null )
                return candyRewards;
            foreach ( var reward in rewards ) {
                // Rewards without a candy are skipped, because the child is named after the candy.
                if ( reward == null || reward.Candy == null)
                    continue;

                GameObject rewardItem = new GameObject (reward.Candy.Name, typeof (ObjectHolderComponent));
                rewardItem.GetComponent<ObjectHolderComponent> ().Object = reward;
                rewardItem.transform.parent = transform;

                candyRewards.Add (rewardItem);
            }
            return candyRewards;
        }
    }

    /// <summary>
    /// Fills the same candyRewards cache as CandyRewards, but from a Deconstruction's candy list,
    /// and it does not skip entries.
    /// </summary>
    public List<GameObject> DeconstructedCandy {
        get {
            var fighter = Object as Deconstruction;
            if ( fighter == null )
                return null;

            if ( candyRewards != null )
                return candyRewards;
            candyRewards = new List<GameObject> ();
            foreach ( var dc in fighter.Candy ) {
                GameObject ingItem = new GameObject (dc.Candy.Name, typeof (ObjectHolderComponent));
                ingItem.GetComponent<ObjectHolderComponent> ().Object = dc;
                ingItem.transform.parent = transform;

                candyRewards.Add (ingItem);
            }
            return candyRewards;
        }
    }

    public GameObject RecipeReward {
        get {
            var reward = Object as ActivityRewardInstance;
            if (reward == null)
                return null;

            if (recipe != null)
                return recipe;

            // When there is no recipe instance, nothing is cached, so the next read checks the
            // reward again.
            if (reward.RecipeInstance == null)
                return null;
            
            recipe = new GameObject (reward.RecipeInstance.Name, typeof (ObjectHolderComponent));
            recipe.transform.parent = transform;
            recipe.GetComponent<ObjectHolderComponent> ().Object = reward.RecipeInstance;

            return recipe;

        }
    }

    public GameObject Deconstruction {
        get {
            var fighter = Object as Fighter;
            if (fighter == null)
                return null;

            if (deconstruction != null)
                return deconstruction;

            var def = fighter.Deconstruction;
            // Likewise, a fighter without a deconstruction returns null without caching.
            if (def == null)
                return null;

            deconstruction = new GameObject(fighter.Name, typeof(ObjectHolderComponent));
            deconstruction.GetComponent<ObjectHolderComponent>().Object = def;
            deconstruction.transform.parent = transform;

            return deconstruction;

        }
    }

    /// <summary>
    /// Shares the recipeMoves cache with FighterMoves, FighterResultMoves and RewardChoiceMoves.
    /// </summary>
    public List<GameObject> RecipeMoves {
        get {
            var recipe = Object as RecipeInstance;
            if ( recipe == null )
                return null;
            if ( recipeMoves != null )
                return recipeMoves;
            recipeMoves = new List<GameObject> ();
            foreach ( var rm in recipe.Moves ) {
                GameObject rmItem = new GameObject (rm.Move.Name, typeof (ObjectHolderComponent));
                rmItem.GetComponent<ObjectHolderComponent> ().Object = rm;
                rmItem.transform.parent = transform;

                recipeMoves.Add (rmItem);
            }
            return recipeMoves;
        }
    }

    public List<GameObject> FighterMoves {
        get {
            var fighter = Object as Fighter;
            var forSale = Object as FighterForSale;
            // A FighterForSale is unwrapped to its Fighter, so the same move list works for shop
            // entries and for owned fighters.
            if (fighter == null && forSale != null && forSale.Fighter != null) {
                fighter = forSale.Fighter;
            }

            if ( fighter == null )
                return null;
            if ( recipeMoves != null )
                return recipeMoves;
            recipeMoves = new List<GameObject> ();
            foreach ( var rm in fighter.Moves ) {
                GameObject rmItem = new GameObject (rm.Move.Name, typeof (ObjectHolderComponent));
                rmItem.GetComponent<ObjectHolderComponent> ().Object = rm;
                rmItem.transform.parent = transform;

                recipeMoves.Add (rmItem);
            }
            return recipeMoves;
        }
    }

    public List<GameObject> FighterResultMoves {
        get {
            var result = Object as TournamentFighterResult;
            if ( result == null )
                return null;
            if ( recipeMoves != null )
                return recipeMoves;
            recipeMoves = new List<GameObject> ();
            // Groups repeated moves by MoveId and counts them, taking the Move from the first
            // entry of each group. For example, moves with ids A, A and B give two children: (A,
            // 2) and (B, 1).
            var moveAmounts = from m in result.Moves
                group m by m.MoveId
                into g
                select new MoveAmount (g.First ().Move, g.Count ());
            foreach ( var move in moveAmounts ) {
                GameObject rmItem = new GameObject (move.Move.Name, typeof (ObjectHolderComponent));
                rmItem.GetComponent<ObjectHolderComponent> ().Object = move;
                rmItem.transform.parent = transform;

                recipeMoves.Add (rmItem);
            }
            return recipeMoves;
        }
    }

    public List<GameObject> FighterResultArmor {
        get {
            var result = Object as TournamentFighterResult;
            if ( result == null )
                return null;
            if ( armorRewards != null )
                return armorRewards;
            armorRewards = new List<GameObject> ();
            foreach ( var piece in result.Armor ) {
                // Armor children are named from the piece id, while most other children use a
                // display name.
                GameObject item = new GameObject ("Armor " + piece.Id, typeof (ObjectHolderComponent));
                item.GetComponent<ObjectHolderComponent> ().Object = piece;
                item.transform.parent = transform;

                armorRewards.Add (item);
            }
            return armorRewards;
        }
    }
    public List<GameObject> RecipeIngredients {
        get {
            var recipe = Object as RecipeInstance;
            if ( recipe == null )
                return null;
            if ( recipeIngredients != null )
                return recipeIngredients;
            recipeIngredients = new List<GameObject> ();
            var ingredients = recipe.RequiredCandy;
            // RequiredCandy is read as key/value pairs: the key is the candy type id and the value
            // the amount.
            foreach ( var ing in ingredients ) {
                GameObject ingItem = new GameObject (ing.ToString (), typeof (ObjectHolderComponent));
                var candyAmount = new CandyAmount (ing.Key, ing.Value);
                ingItem.GetComponent<ObjectHolderComponent>().Object = candyAmount;
                ingItem.transform.parent = transform;
                // The child is renamed to the candy's display name once the CandyAmount has
                // resolved it.
                ingItem.name = candyAmount.Candy.Name;

                recipeIngredients.Add (ingItem);
            }
            return recipeIngredients;
        }
    }



    public List<GameObject> RewardChoices {
        get {
            var recipe = Object as SweetenerInstance;
            if ( recipe == null )
                return null;
            if ( rewardChoices != null )
                return rewardChoices;
            rewardChoices = new List<GameObject> ();
            var choices = recipe.RewardChoices;
            foreach ( var ing in choices ) {
                GameObject ingItem = new GameObject ("Reward " + ing.Id, typeof (ObjectHolderComponent));
                ingItem.GetComponent<ObjectHolderComponent>().Object = ing;
                ingItem.transform.parent = transform;

                rewardChoices.Add (ingItem);
            }
            return rewardChoices;
        }
    }

    public GameObject FirstRewardChoice {
        get {
            // Reads index 0 of RewardChoices, building that list on first access.
            return RewardChoices[0];
        }
    }

    public GameObject SecondRewardChoice
    {
        get
        {
            return RewardChoices[1];
        }
    }

    public SweetenerRewardChoice FirstRewardChoiceObject
    {
        get
        {
            // Unwraps the child's holder to get the reward choice model itself.
            return FirstRewardChoice.GetComponent<ObjectHolderComponent>().Object as SweetenerRewardChoice;
        }
    }

    public SweetenerRewardChoice SecondRewardChoiceObject
    {
        get
        {
            return SecondRewardChoice.GetComponent<ObjectHolderComponent>().Object as SweetenerRewardChoice;
        }
    }

    public List<GameObject> RewardChoiceIngredients {
        get {
            // Uses the same recipeIngredients cache as RecipeIngredients, but reads CandyType and
            // Amount fields from the choice's required candy.
            var recipe = Object as SweetenerRewardChoice;
            if (recipe == null)
                return null;
            if (recipeIngredients != null)
                return recipeIngredients;
            recipeIngredients = new List<GameObject>();
            var ingredients = recipe.RequiredCandy;
            foreach (var ing in ingredients)
            {
                GameObject ingItem = new GameObject(ing.ToString(), typeof(ObjectHolderComponent));
                var candyAmount = new CandyAmount(ing.CandyType, ing.Amount);
                ingItem.GetComponent<ObjectHolderComponent>().Object = candyAmount;
                ingItem.name = candyAmount.Candy.Name;
                ingItem.transform.parent = transform;

                recipeIngredients.Add(ingItem);
            }
            return recipeIngredients;
        }
    }

    public string RewardChoiceDescription {
        get {
            var recipe = Object as SweetenerRewardChoice;
            if (recipe == null)
                return null;

            return recipe.Description;
        }
    }

    public List<GameObject> RewardChoiceMoves {
        get {
            var recipe = Object as SweetenerRewardChoice;
            if ( recipe == null )
                return null;

            if ( recipeMoves != null )
                return recipeMoves;
            recipeMoves = new List<GameObject>();
            var rewardsTable = recipe.RewardsTable;
            // A missing rewards table gives an empty list with a warning, and the empty list stays
            // cached until Reset.
            if (rewardsTable == null) {
                Debug.LogWarning("Invalid rewards table on Sweetener Reward Choice: " + recipe.Id);
                return recipeMoves;
            }
            foreach (ActivityReward reward in recipe.RewardsTable.Rewards) {
                // Only rewards of type Move become children; other reward types in the table are
                // ignored.
                if (reward.Type != RewardType.Move)
                    continue;

                GameObject rewardItem = new GameObject(reward.Move.Name, typeof(ObjectHolderComponent));
                rewardItem.GetComponent<ObjectHolderComponent>().Object = reward;
                rewardItem.transform.parent = transform;
                recipeMoves.Add(rewardItem);
            }

            return recipeMoves;
        }
    }

    public GameObject CookedFighter {
        get {
            var recipe = Object as RecipeInstance;
            if ( recipe == null )
                return null;

            if (cookedFighter != null)
                return cookedFighter;

            // Builds one child holding the fighter the recipe creates, named after that fighter.
            cookedFighter = new GameObject (recipe.CreatedFighter.Name, typeof (ObjectHolderComponent));
            cookedFighter.GetComponent<ObjectHolderComponent> ().Object = recipe.CreatedFighter;
            cookedFighter.transform.parent = transform;

            return cookedFighter;
        }
    }

    public GameObject SweetenedFighter {
        get {
            var sweetenerInstance = Object as SweetenerInstance;
            if ( sweetenerInstance == null )
                return null;

            if (sweetenedFighter != null)
                return sweetenedFighter;

            var fighterId = sweetenerInstance.FighterId;
            // Searches the service's treat objects for a holder whose Fighter has the sweetener's
            // FighterId; holders with non-Fighter objects are skipped.
            foreach ( var treat in TreatfighterGameService.Instance.TreatsGO ) {
                var fighter = treat.GetComponent<ObjectHolderComponent> ().Object as Fighter;

                if ( fighter == null ) {
                    continue;
                }
                if ( fighter.Id == fighterId ) {
                    sweetenedFighter = treat;
                    return treat;
                }

            }
                 
            // Reached only when nothing matched, so the value is null and the search runs again on
            // the next read.
            return sweetenedFighter;
        }
    }

    /// <summary>
    /// Subscription to the global "OnBlock" event, kept so it can be removed on destroy.
    /// </summary>
    EventSubscription sub;

    protected override void Start()
    {
        base.Start();
        // Each "OnBlock" event rebuilds this holder's children through Reset.
        sub = SubscribeGlobal("OnBlock", e => Reset());
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribing stops the global event from calling Reset on a destroyed component.
        if (sub != null)
            sub.Unsubscribe();
    }

    /// <summary>
    /// Fires one event per property, with Object as payload, then marks the same property names
    /// changed on this GameObject. The strings equal the property names above; a property without
    /// entries here is not re-announced on Reset.
    /// </summary>
    public void FireAllEvents() {
        FireEvent("Object", Object);
        FireEvent("GoodyBundleItems", Object);
        FireEvent("RecipeRewards", Object);
        FireEvent("CandyRewards", Object);
        FireEvent("DeconstructedCandy", Object);
        FireEvent("RecipeReward", Object);
        FireEvent("Deconstruction", Object);
        FireEvent("RecipeMoves", Object);
        FireEvent("FighterMoves", Object);
        FireEvent("FighterResultMoves", Object);
        FireEvent("FighterResultArmor", Object);
        FireEvent("RecipeIngredients", Object);
        FireEvent("RewardChoices", Object);
        FireEvent("FirstRewardChoice", Object);
        FireEvent("SecondRewardChoice", Object);
        FireEvent("RewardChoiceIngredients", Object);
        FireEvent("RewardChoiceDescription", Object);
        FireEvent("RewardChoiceMoves", Object);
        FireEvent("CookedFighter", Object);
        FireEvent("SweetenedFighter", Object);

        gameObject.MarkPropertyChanged("Object");
        gameObject.MarkPropertyChanged("GoodyBundleItems");
        gameObject.MarkPropertyChanged("RecipeRewards");
        gameObject.MarkPropertyChanged("CandyRewards");
        gameObject.MarkPropertyChanged("DeconstructedCandy");
        gameObject.MarkPropertyChanged("RecipeReward");
        gameObject.MarkPropertyChanged("Deconstruction");
        gameObject.MarkPropertyChanged("RecipeMoves");
        gameObject.MarkPropertyChanged("FighterMoves");
        gameObject.MarkPropertyChanged("FighterResultMoves");
        gameObject.MarkPropertyChanged("FighterResultArmor");
        gameObject.MarkPropertyChanged("RecipeIngredients");
        gameObject.MarkPropertyChanged("RewardChoices");
        gameObject.MarkPropertyChanged("FirstRewardChoice");
        gameObject.MarkPropertyChanged("SecondRewardChoice");
        gameObject.MarkPropertyChanged("RewardChoiceIngredients");
        gameObject.MarkPropertyChanged("RewardChoiceDescription");
        gameObject.MarkPropertyChanged("RewardChoiceMoves");
        gameObject.MarkPropertyChanged("CookedFighter");
        gameObject.MarkPropertyChanged("SweetenedFighter");
    }

}



/// <summary>
/// Serializable CAT value holding an ITournament; it adds no members.
/// </summary>
[Serializable]
public class TournamentValue : CATValue<ITournament> {

}



/// <summary>
/// Serializable CAT value holding the FTUE state; it adds no members.
/// </summary>
[Serializable]
public class FTUEStateValue : CATValue<Treatfighter.Models.FTUEState> {
}
