/*
 * Declares empty, concrete subclasses that fix the type argument of the generic CATValue and
 * CATListValue holders for fighters, candies, sweeteners, expeditions and other model types. None
 * adds members, so all behaviour comes from the base classes. The [Serializable] attribute on each
 * closed type lets Unity serialize it when used as a field.
 */
using System;
using ChimaeraPlatform.Activities;
using EldeVia.CAT.Values;
using Treatfighter.Activities;
using Treatfighter.Models;
using TreatFighterCalculator.Models;
using UnityEngine;

[Serializable]
public class FighterValue : CATValue<Fighter>
{
}

[Serializable]
public class ActivityValue : CATValue<Activity>
{
}

[Serializable]

public class QualityValue : CATValue<Quality>
{
}

[Serializable]
public class FighterListValue : CATListValue<Fighter>
{
}

[Serializable]
public class ExpeditionValue : CATValue<IExpedition>
{
}

[Serializable]
public class ExpeditionListValue : CATListValue<IExpedition>
{
}

[Serializable]
public class RecipeValue : CATValue<RecipeInstance>
{
}

[Serializable]
public class CandyValue : CATValue<CandyInstance>
{
}

[Serializable]
public class CandyAmountValue : CATValue<CandyAmount>
{
}

[Serializable]
public class CandyTypeValue : CATValue<Candy>
{
}

[Serializable]
public class CrystalBundleValue : CATValue<CrystalBundle>
{
}

[Serializable]
public class GoodyBundleValue : CATValue<GoodyBundle>
{
}

[Serializable]
public class FighterForSaleValue : CATValue<FighterForSale>
{
}

[Serializable]
public class GoodyValue : CATValue<Goody>
{
}

[Serializable]
public class SweetnessValue : CATValue<Sweetness>
{
}

[Serializable]
public class SweetenerBlueprintValue : CATValue<SweetenerBlueprint>
{
}

[Serializable]
public class SweetenerInstanceValue : CATValue<SweetenerInstance>
{
}

[Serializable]
public class SweetenerRewardChoiceValue : CATValue<SweetenerRewardChoice>
{
}

[Serializable]
public class ChimaeraNameValue : CATValue<ChimaeraWrapper.Data.ChimaeraName>
{
}

/// <summary>
/// Wraps the same RecipeInstance type as RecipeValue but is a separate class, so a field declared
/// as one type will not accept an instance of the other.
/// </summary>
[Serializable]
public class RecipeInstanceValue : CATValue<RecipeInstance>
{
}

[Serializable]
public class DeconstructionValue : CATValue<Deconstruction>
{
}
