/*
 * Per-object and global publish/subscribe for named CAT events. Subscribe and SubscribeGlobal
 * return an EventSubscription that holds the callback, a once flag and the manager to leave, with
 * null meaning the global table. FireEvent and FireGlobalEvent call subscribers from a snapshot of
 * the list, log any exceptions, and remove once-subscribers only after the loop. A manager also
 * registers its GameObject with the conductor's name service in Start and removes it in OnDestroy,
 * holding the service only through a weak reference.
 */
using System;
using System.Collections.Generic;
using EldeVia.Name;
using UnityEngine;

namespace EldeVia.CAT
{
	public class CATEvent
	{
		public GameObject source;
		public string name;
		public object data;

		public CATEvent(GameObject src, string nm, object dat)
		{
			source = src;
			name = nm;
			data = dat;
		}
	}
	
	public class EventSubscription
	{
		public Action<CATEvent> callback;

		public bool once;
		
		// For unsubscribing.
		public string eventName;
		public CATEventManager manager;

		protected EventSubscription()
		{}

		public EventSubscription(Action<CATEvent> cb, bool one, string eName, CATEventManager mgr)
		{
			callback = cb;
			once = one;
			eventName = eName;
			manager = mgr;
		}

		/// <summary>
		/// A null manager routes the call to the static global table, which is how SubscribeGlobal
		/// subscriptions find their way back. Clearing callback also makes FireEvent skip this
		/// subscription if a snapshot still holds it.
		/// </summary>
		public virtual void Unsubscribe()
		{
			if(manager == null)
			{
				CATEventManager.UnsubscribeGlobal(eventName, this);
			}
			else
			{
				manager.Unsubscribe (eventName, this);
			}
			// Null out our connections to the manager and such once unsubscribed to allow for potential garbage collection
			// of older subscription managers.
			manager = null;
			callback = null;
		}
	}
	
	/// <summary>
	/// Wraps another subscription that can be assigned later. Unsubscribing forwards to it and does
	/// nothing while it is null; this wrapper's own callback, manager and eventName stay unset.
	/// </summary>
	public class DelayedEventSubscription : EventSubscription
	{		
		// For unsubscribing.
		public EventSubscription subscription;

		public DelayedEventSubscription()
		{
		}
		
		public override void Unsubscribe()
		{
			// Unsubscribe of the EventSubscription does things like null the callback 
			// which means the manager proxy will just clean itself up later.
			if(subscription != null) {
				subscription.Unsubscribe();
			}
		}
	}

	public abstract class CATEventManager : CATComponent
	{
		/// <summary>
		/// Static, so every manager shares it. Unlike the per-manager table, its emptied lists are
		/// never removed.
		/// </summary>
		private static Dictionary<string, List<EventSubscription>> globalCallbacks = new Dictionary<string, List<EventSubscription>>();

		private WeakReference weakNameService;
		
		#region Lifecycle
		protected virtual void Start()
		{
			RegisterWithNameService();
		}
		
		protected virtual void OnDestroy()
		{
			INameService nameService = null;
			// Returns quietly when registration never happened or the weakly held service has been
			// collected.
			if(weakNameService == null || (nameService = weakNameService.Target as INameService) == null)
			{
				return;
			}
			
			nameService.Remove(gameObject);
		}
		
		private void RegisterWithNameService()
		{
			Conductor conductor = Conductor.GetConductor ();
			INameService nameService = null;
			if (conductor != null)
			{
				// Only a weak reference is kept, so this manager does not keep the service alive.
				weakNameService = new WeakReference(conductor.GetLocalServiceByInterface<INameService>());
				nameService = weakNameService.Target as INameService;
				
				if (nameService != null)
				{
					nameService.Register (gameObject);
				}
			}
		}
		#endregion
		
		#region Subscribe
		protected Dictionary<string, List<EventSubscription>> callbacks = new Dictionary<string, List<EventSubscription>>();

		/// <summary>
		/// Subscribing the same callback twice is allowed; each subscription gets its own holder
		/// and its own call per firing.
		/// </summary>
		public EventSubscription Subscribe(string eventName, Action<CATEvent> callback, bool once = false)
		{
			if(!callbacks.ContainsKey(eventName))
			{
				callbacks[eventName] = new List<EventSubscription>();
			}
			
			EventSubscription subscriberDelegate = new EventSubscription(callback, once, eventName, this);
			
			callbacks[eventName].Add (subscriberDelegate);
			
			return subscriberDelegate;
		}
		
		public void Unsubscribe(string eventName, EventSubscription callbackHolder)
		{
			if(!callbacks.ContainsKey(eventName))
			{
				return;
			}

			callbacks[eventName].Remove(callbackHolder);
			
			// Emptied lists are dropped so that FireEvent's ContainsKey check exits early.
			if(callbacks[eventName].Count == 0)
			{
				callbacks.Remove(eventName);
			}
		}
		        
		public void FireEvent(string eventName, object data)
		{
			if(!callbacks.ContainsKey(eventName))
			{
				return;
			}
			
			var evt = new CATEvent(gameObject, eventName, data);
			var toRemove = new List<EventSubscription>();
			
			// In case a subscribed method modifies the list.
			var callbacksCopy = new List<EventSubscription>(callbacks[eventName]);
			// The loop walks a copy, so subscriptions added during a callback wait for the next
			// firing.
			for (int i = 0; i < callbacksCopy.Count; i++) 
			{
                // Subscriptions that were unsubscribed during this firing, or earlier, have null
                // callbacks and are skipped.
                if( callbacksCopy[i].callback == null )
                {
                    continue;
                }
                
				// A once-subscriber is queued before its callback runs, so it is removed even if
				// that callback throws.
				if(callbacksCopy[i].once)
				{
					toRemove.Add(callbacksCopy[i]);
				}
				
                try
                {
				    callbacksCopy[i].callback(evt);
                }
                catch (Exception e)
                {
					// Unity's null check skips logging once this GameObject has been destroyed.
					if(gameObject) 
					{
					    Debug.LogError(e, gameObject);
					}
                }
			}
			
			for (int i = 0; i < toRemove.Count; i++)
			{
				Unsubscribe(eventName, toRemove[i]);
			}
		}
		#endregion
		
		#region Global Subscribe
		public static EventSubscription SubscribeGlobal(string eventName, Action<CATEvent> callback, bool once = false)
		{
			if(!globalCallbacks.ContainsKey(eventName))
			{
				globalCallbacks[eventName] = new List<EventSubscription>();
			}
			
			EventSubscription subscriberDelegate = new EventSubscription(callback, once, eventName, null);
			
			globalCallbacks[eventName].Add (subscriberDelegate);
			
			return subscriberDelegate;
		}
		
		public static void UnsubscribeGlobal(string eventName, EventSubscription callbackHolder)
		{
			if(!globalCallbacks.ContainsKey(eventName))
			{
				return;
			}

			// Empty lists stay in the global table, so later firings still pass the ContainsKey
			// check.
			globalCallbacks[eventName].Remove(callbackHolder);
		}
		
		public static void FireGlobalEvent(GameObject source, string eventName, object data)
		{		
			if(!globalCallbacks.ContainsKey(eventName))
			{
				return;
			}
			
			var evt = new CATEvent(source, eventName, data);
			var toRemove = new List<EventSubscription>();
			// This iterates over a copy, so a subscription a callback adds waits for the next
			// firing. Null callbacks are not skipped; they throw and are logged.
			var subscriptions = new List<EventSubscription>(globalCallbacks[eventName]);
			for (int i = 0; i < subscriptions.Count; i++)
			{
				// Perform the 'once' check outside of the try for old behaviour compatibility.
				if(subscriptions[i].once)
				{
					toRemove.Add(subscriptions[i]);
				}
				
				try
				{
					subscriptions[i].callback(evt);
                }
				catch (Exception e)
				{
					Debug.LogError(e, source);
				}
			}
			
			for (int i = 0; i < toRemove.Count; i++)
			{
				UnsubscribeGlobal(eventName, toRemove[i]);
			}
		}

		#endregion
	}
}
