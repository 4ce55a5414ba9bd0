/*
 * Concrete value component that binds the generic value component base to Fighter.
 */
using EldeVia.CAT.Values;
using Treatfighter.Models;

public class FighterValueComponent : CATGenericValueComponent<Fighter>
{
    public FighterValueComponent()
    {
    }
}
