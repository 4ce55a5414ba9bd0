/*
 * Base class for scene services. On Start it finds the conductor's name service, keeps only a weak
 * reference to it, and registers its game object. On destroy it removes that object if the service
 * is still reachable.
 */
using System.Collections.Generic;
using EldeVia.Name;
using UnityEngine;

namespace EldeVia {
	[CAT.CATegory("")]
	public abstract class ServiceBehaviour : MonoBehaviour {
		private System.WeakReference weakNameService = null;

		public bool Active {
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		protected virtual void Start() {
			RegisterWithNameService();
		}
		
		protected virtual void OnDestroy() {
			INameService nsvc = null;
			// Skips removal when registration never ran or the name service has already been
			// collected.
			if(weakNameService == null || (nsvc = weakNameService.Target as INameService) == null) {
				return;
			}
			nsvc.Remove(gameObject);
		}

		private void RegisterWithNameService() {
			Conductor conductor = Conductor.GetConductor();
			INameService nsvc = null;
			if(conductor != null) {
				weakNameService = new System.WeakReference(conductor.GetLocalServiceByInterface<INameService>());
				nsvc = weakNameService.Target as INameService;
				if(nsvc != null) {
					nsvc.Register(gameObject);
				}
			}
		}
	}
}
