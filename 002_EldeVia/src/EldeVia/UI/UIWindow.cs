/*
 * Window component whose child actions run on open (those without the Stop type) and on close
 * (those with it). It raises local OnOpened and OnClosed events once those actions finish.
 */
using UnityEngine;
using UnityEngine.Events;

using System.Collections.Generic;
using EldeVia.CAT;

namespace EldeVia.UI {
	[CATAllowSubObjects(typeof(CATAction))]
	[CATAllowChildActionTypes(CATActionType.Stop)]
	[RequireComponent(typeof(CanvasGroup))]
	public class UIWindow : CATEventManager {
		public UIWindowType windowType;

		public List<CATAction> StartActions {
			get {
				return FilterChildren<CATAction>(act => !act.HasActionType(CATActionType.Stop));
			}
		}

		public List<CATAction> StopActions {
			get {
				return FilterChildren<CATAction>(act => act.HasActionType(CATActionType.Stop));
			}
		}

		public Deferred Open(CATContext context) {
			// A context derived from the caller's and tied to this window's GameObject, used for
			// the window's own actions.
			CATContext ownedContext = new CATContext(context, gameObject);

			// The predicate only serves to reach each data binding and give it the caller's
			// context. Returning false selects none of them.
			FilterChildren<DataBindBase>((arg) => {
				arg.SetContext(context);
				return false;
			});

			
			// A window with a StateMachine skips the start actions and reports itself opened at
			// once.
			if (GetComponent<StateMachine>() != null) {
				FireEvent("OnOpened", null);
				return Deferred.Succeed(true);
			}

			return RunActions(StartActions, ownedContext).AddCallback((result, args) => {
				FireEvent("OnOpened", null);
				return result;
			});
		}

		public Deferred Close(CATContext context) {
			CATContext ownedContext = new CATContext(context, gameObject);

			// Data bindings are told about the close only after the stop actions finish, and
			// OnClosed is raised after that.
			return RunActions(StopActions, ownedContext).AddCallback((result, args) => {

				DataBindBase[] b = GetComponentsInChildren<DataBindBase>();
				for (int x = 0; x < b.Length; ++x) {
					b[x].OnClose();
				}
				FireEvent("OnClosed", null);
				return result;
			});
		}
	}
}
