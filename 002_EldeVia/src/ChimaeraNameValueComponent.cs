/*
 * Concrete value component that binds the generic value component base to ChimaeraName.
 */
using EldeVia.CAT.Values;
using ChimaeraWrapper.Data;

public class ChimaeraNameValueComponent : CATGenericValueComponent<ChimaeraName>
{
    public ChimaeraNameValueComponent()
    {
    }
}
