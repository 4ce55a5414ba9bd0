/*
 * Service contract that reports the current realm and returns a Deferred for entering one by ID.
 */
namespace EldeVia.Realms {
	public interface IRealmService : IService {
		string GetRealmID();
		Realm GetRealm();

		Deferred EnterRealm(string realmID);
	}
}
