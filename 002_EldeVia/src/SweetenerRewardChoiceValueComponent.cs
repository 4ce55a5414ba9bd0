/*
 * Exposes a SweetenerRewardChoice as a generic CAT value component.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;
using TreatFighterCalculator.Models;

public class SweetenerRewardChoiceValueComponent : CATGenericValueComponent<SweetenerRewardChoice> {

}
