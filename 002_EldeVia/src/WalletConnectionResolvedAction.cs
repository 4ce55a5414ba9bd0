using EldeVia;
using EldeVia.CAT;
using Treatfighter.Models;
using Newtonsoft.Json;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Fires the global event that tells listeners the wallet dialog may be dismissed.
/// </summary>
public class WalletConnectionResolvedAction : CATInstantAction
{
    protected override void DoAction(CATContext context)
    {
        // If a dialogue is spawned by the wallet RPC connection,
        // we will receive this event and this gameObject (which is
        // responsible for handling it.)
        //
        // Some way for the player to "dismiss" these dialogues, in our
        // case due to the "this may disconnect your wallet" warning
        // appearing ridiculously early, would be to handle this event
        // and destroy the created dialogues.
        CATEventManager.FireGlobalEvent(gameObject, "WalletRunningDialogueDismissed", null);
    }
}
