/*
 * Specializes the generic list value component to hold Sprite elements.
 */
using UnityEngine;

namespace EldeVia.CAT.Values {

    public class SpriteListValueComponent : CATGenericListValueComponent<Sprite> {


    }
}
