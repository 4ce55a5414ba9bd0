/*
 * Specializes the generic value component to hold a single Sprite value.
 */
using UnityEngine;
namespace EldeVia.CAT.Values {
    public class SpriteValueComponent : CATGenericValueComponent<Sprite> {
    }
}
