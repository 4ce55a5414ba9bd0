/*
 * Exposes a ResolutionComponent through the generic CAT value component.
 */
using EldeVia;
using EldeVia.CAT.Values;
using EldeVia.CAT;
using UnityEngine;
using UnityEngine.UI;

public class ResolutionValueComponent : CATGenericValueComponent<ResolutionComponent>
{
}
