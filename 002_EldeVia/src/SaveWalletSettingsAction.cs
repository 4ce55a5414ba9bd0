/*
 * Instant action that writes wallet settings from its inputs into the game service, the reverse of
 * LoadWalletSettingsAction. The cookie toggle picks one of two modes. Cookie mode writes only the
 * path, and the other mode writes username, password and host URL. The fields of the mode not
 * chosen keep whatever the service already held.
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
public class SaveWalletSettingsAction : CATInstantAction 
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

	    // With no service of the expected type, only a warning is logged and nothing is written.
	    if (service == null)
	    {
	        Debug.LogWarning("Could not save wallet settings.");
	        return;
	    }
        
        if (cookieToggled.GetValue(context))
        {
            var newPath = newCookiePath.GetValue(context);
            // A null or empty path is stored as null, so this action never stores an empty-string
            // path.
            if (string.IsNullOrEmpty(newPath))
            {
                service.WalletCookiePath = null;
            }
            else
            {
                service.WalletCookiePath = newPath;
            }
            service.UseCookie = true;
        }
        else
        {
            service.WalletUsername = newUsername.GetValue(context);
            service.WalletPassword = newPassword.GetValue(context);
            service.WalletHostUrl = newHostUrl.GetValue(context);
            service.UseCookie = false;
        }
	}
}
