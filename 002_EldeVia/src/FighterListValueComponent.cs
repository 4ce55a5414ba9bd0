/*
 * Concrete list value component that binds the generic list base to Fighter.
 */
using EldeVia.CAT.Values;
using Treatfighter.Models;

public class FighterListValueComponent : CATGenericListValueComponent<Fighter>
{
    public FighterListValueComponent()
    {
    }
}
