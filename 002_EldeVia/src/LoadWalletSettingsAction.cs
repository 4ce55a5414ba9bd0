/*
 * Instant action that copies the game service's current wallet settings into its five value
 * outputs: the cookie flag, cookie path, username, password and host URL. It does the reverse of
 * SaveWalletSettingsAction.
 */
using EldeVia;
using EldeVia.CAT;
using Treatfighter.Models;
using ChimaeraPlatform.Models;
using Newtonsoft.Json;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

[CATegory("Action/TreatFighter")]
public class LoadWalletSettingsAction : CATInstantAction 
{
	public BoolValue cookieToggled;
	public StringValue newCookiePath;
	public StringValue newUsername;
	public StringValue newPassword;
	public StringValue newHostUrl;
	
    #region Inputs
	#endregion

	#region Outputs
	#endregion

	protected override void DoAction(CATContext context)
	{
	    var service = TreatfighterGameService.Instance as TreatfighterGameService;

	    // The cast gives null when the instance is missing or of another type; then only a warning
	    // is logged and the outputs keep their previous values.
	    if (service == null)
	    {
	        Debug.LogWarning("Could not load wallet settings.");
	        return;
	    }

        cookieToggled.SetValue(context, service.UseCookie);
        newCookiePath.SetValue(context, service.WalletCookiePath);
        newUsername.SetValue(context, service.WalletUsername);
        newPassword.SetValue(context, service.WalletPassword);
        newHostUrl.SetValue(context, service.WalletHostUrl);
	}
}
