/*
 * Keeps one persistent manager object that owns the named services and connection factories found
 * on its child objects, runs child actions at start, and optionally loads stored values before
 * marking itself started and running the callbacks waiting for that. Awake registers services
 * first, so Start can run child actions and look up the storage and name services. FinishStartup
 * runs either directly or after the storage load coroutine. Calls from other threads and delayed
 * calls go through a synchronized queue that Update drains on the main thread, while looping calls
 * run directly inside a coroutine.
 */
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Storage;
using EldeVia.Name;

using System.Collections;
using System.Collections.Generic;
using System;

namespace EldeVia
{
    /// <summary>
    /// Pairs a callback with its argument array, so it can wait in the cross-thread queue until
    /// Update invokes it.
    /// </summary>
    public class QueuedCall{
        public Action<object[]> func;
        public object[] args;
        public QueuedCall(Action<object[]> func, object[] args){
            this.func = func;
            this.args = args;
        }

        public void Call(){
            func(args);
        }
    }

    [RequireComponent (typeof(ValueHolder))]
    public class Conductor: MonoBehaviour
    {

        /// <summary>
        /// Set in Awake by the first Conductor to wake, and later copies destroy themselves.
        /// GetConductor therefore returns this one, or null before any Conductor has woken.
        /// </summary>
        public static Conductor instance;

        protected bool started = false;

        /// <summary>
        /// Wrapped with Queue.Synchronized in Awake, so other threads can enqueue while Update
        /// dequeues on the main thread.
        /// </summary>
        Queue callsFromThreads;

        /// <summary>
        /// Keyed by child object name, or by the name given to RegisterService. A later
        /// registration under the same name replaces the earlier one.
        /// </summary>
        private Dictionary<string,IService> services;
        /// <summary>
        /// Keyed by each factory's protocol string, which GetService matches against the protocol
        /// of a service location.
        /// </summary>
        private Dictionary<string,IConnectionFactory> connectionFactories;

        /// <summary>
        /// Callbacks added by CallOnInitialized before startup finished. FinishStartup runs them in
        /// order and does not clear the list.
        /// </summary>
        private List<Action<Conductor>> callOnCompletes;

        private WeakReference weakNameService;

        public bool Started{
            get{ return this.started;}
        }

        /// <summary>
        /// Only direct children are scanned. One child can register both a service and a connection
        /// factory.
        /// </summary>
        public void RegisterServices(){
            for(int i = 0; i < this.transform.childCount; i++){
                var child = this.transform.GetChild(i);
                IService svc = child.GetComponent<IService>();
                IConnectionFactory fact = child.GetComponent<IConnectionFactory>();

                if(svc != null)
                    RegisterService(child.name, svc);
                if(fact != null)
                    RegisterConnectionFactory(fact);
            }
        }

        public void RegisterService(string name, IService service){
            this.services[name] = service;
            // Initialize runs at registration, so while a child's service initializes, services on
            // later children are not yet in the dictionary.
            service.Initialize(this);
        }

        public void RegisterConnectionFactory(IConnectionFactory cfact){
            this.connectionFactories[cfact.GetProtocol()] = cfact;
        }

        void Awake(){
            // A second Conductor destroys its whole game object and returns before touching
            // instance, so the first Conductor stays the global one.
            if(instance != null && instance != this){
                Destroy(this.gameObject);
                return;
            }
            DontDestroyOnLoad(this);
            Log.getInstance().log("Starting Conductor");

            GetComponent<EldeVia.CAT.Values.ValueHolder>().SetAsGlobal();
            this.callOnCompletes = new List<Action<Conductor>>();
            this.callsFromThreads = Queue.Synchronized(new Queue());
            this.services = new Dictionary<string, IService>();
            this.connectionFactories = new Dictionary<string, IConnectionFactory>();
            // instance is set before RegisterServices, so services that call GetConductor inside
            // Initialize see this Conductor.
            instance = this;
            RegisterServices();
        }

        void Start(){

            // Each direct child's CATAction is started with a fresh context rooted at the
            // Conductor's game object. This happens before any stored values are loaded.
            for(int i = 0; i < this.transform.childCount; i++){
                var child = this.transform.GetChild(i);
                CATAction catAction = child.GetComponent<CATAction>();

                if(catAction != null){
                    catAction.Run(new CATContext(gameObject));
                }
            }

            var vh = this.GetComponent<ValueHolder>();
            var storageSvc = this.GetLocalServiceByInterface<IStorageService>();

            // Stored values are loaded only when a storage service exists and the holder's storage
            // level is not None. Otherwise startup finishes at once inside Start.
            if(vh != null && storageSvc != null 
                && vh.storageLevel != StorageLevel.None){
                StartCoroutine(this.LoadData(vh, storageSvc));
            }else{
                this.FinishStartup();
            }
            // Registration with the name service follows the start of the load coroutine and does
            // not wait for loading to finish.
            RegisterWithNameService();
        }

        /// <summary>
        /// Returns quietly if registration never ran or the weakly held name service has been
        /// collected.
        /// </summary>
        void OnDestroy(){
            INameService ns = null;
            if(this.weakNameService == null || (ns = this.weakNameService.Target as INameService ) == null)
                return;
            ns.Remove(this.gameObject);
        }

        void RegisterWithNameService(){
            this.weakNameService = new WeakReference
                (GetLocalServiceByInterface<INameService>());
            
            var ns = this.weakNameService.Target as INameService;
            if(ns != null)
                ns.Register(this.gameObject);
        }

        /// <summary>
        /// The keys are the generic keys for the holder's storage level followed by its own
        /// storageKey. FinishStartup runs once the yielded load completes.
        /// </summary>
        IEnumerator LoadData(ValueHolder ns, IStorageService ssvc){
            var keys = StorageUtilities.GenerateGenericStorageKeys(ns.storageLevel);
            keys.Add(ns.storageKey);
            yield return ssvc.Load<ValueHolder>(keys, this.gameObject,false,null);
            FinishStartup();
        }

        void FinishStartup(){
            // Once started is true, later CallOnInitialized calls run their callback at once
            // instead of adding it to the list.
            started = true;
            for(int i = 0; i < this.callOnCompletes.Count; i++){
                this.callOnCompletes[i](this);
            }
        }

        void Update(){
                //Go through all functions		
            try{				
                // The whole queue is drained in a single frame. An exception from one call is
                // logged and ends draining for that frame, which leaves the remaining calls for
                // the next Update.
                while (callsFromThreads.Count > 0)	
                {					
                    ( callsFromThreads.Dequeue() as QueuedCall ).Call();				
                }			
            } catch(System.Exception err){
                Log.getInstance().err(err);
            }		
        }		

        /// <summary>
        /// The Deferreds returned by each service's Stop are not awaited before the factories
        /// disconnect.
        /// </summary>
        void OnApplicationQuit(){
            foreach(var svc in this.services.Values){
                svc.Stop();
            }

            foreach(var conn in this.connectionFactories.Values){
                conn.DisconnectAll();
            }
        }

//Call a method from a thread	
        public void QueueCallFromThread(Action<object[]> func, params object[] args){
            // Callable from other threads because the queue is synchronized. The call itself runs
            // on the main thread during a later Update.
            callsFromThreads.Enqueue(new QueuedCall(func, args));		
        }

// Call when initialized		
        public void CallOnInitialized(Action<Conductor> callback){
            // Runs the callback at once if startup has finished. Otherwise it waits in
            // callOnCompletes for FinishStartup.
            if(started){
                callback(this);
            }else{
                callOnCompletes.Add(callback);
            }
        }
        
        public static Conductor GetConductor(){
            return instance;
        }

        public IService GetLocalServiceByName(string name){
            // An unknown name throws KeyNotFoundException rather than returning null.
            return services[name];
        }

        /// <summary>
        /// Returns the first registered service that implements T, in dictionary enumeration order.
        /// If none does, it returns default(T), which is null for interface types.
        /// </summary>
        public T GetLocalServiceByInterface<T>()where T: IService{
            foreach(var service in services.Values){
                if(service is T){
                    return (T) service;
                }
            }
            return default(T);
        }
        public Deferred GetService(ServiceLoc serviceLoc){
            // The "local" protocol resolves at once from the services dictionary. Any other
            // protocol goes to its registered factory, and an unregistered protocol throws.
            if(serviceLoc.protocol == "local"){
                return Deferred.Succeed(GetLocalServiceByName(serviceLoc.path));
            }else{
                return connectionFactories[serviceLoc.protocol].GetService(serviceLoc);
            }
        }

        /// <summary>
        /// Works as a Deferred callback. A non-null result ends the chain; otherwise the next
        /// location is removed from the shared list, tried, and chained back here. For example,
        /// with locations A and B, a null from A leads to trying B. If B also gives null, the list
        /// is empty and the exception is thrown.
        /// </summary>
        private object _gotService(object result, object[] args){
            var servicesToConnect = args[0] as List<ServiceLoc>;
            if(result != null)
                return result;
            if(servicesToConnect.Count == 0)
                throw new System.Exception("Out of connections in getOneService!");

            var serviceLoc = servicesToConnect[0];
            servicesToConnect.RemoveAt(0);

            var svc = GetService(serviceLoc);
            return svc.AddBoth(_gotService, new object[]{servicesToConnect});
        }

        public Deferred GetOneService(List<ServiceLoc> serviceLocs){
            // Copied because _gotService removes entries from the list it receives, which leaves
            // the caller's list untouched.
            var _serviceLocs = new List<ServiceLoc>(serviceLocs);
            
            // Starting with a null result makes the first pass try the first location.
            return _gotService(null, new object[]{_serviceLocs}) as Deferred;
        }

        /// <summary>
        /// After the wait the call is queued rather than run, so it executes in a later Update.
        /// Cancelling before the wait ends skips it; cancelling after it is queued does not.
        /// </summary>
        IEnumerator _laterCaller(DelayedCall dc)
        {
            yield return new WaitForSeconds(dc.time);
            if(!dc.cancelled){
                try
                {
                    QueueCallFromThread(dc.func, dc.args);
                }
                catch (System.Exception err)
                {
                    Log.getInstance().err(err);
                }
            }
        }

        /// <summary>
        /// The returned DelayedCall lets the caller set cancelled before time seconds pass.
        /// </summary>
        public DelayedCall CallLater(Action< object[] > func, float time, params object[] args){
            var dc = new DelayedCall();
            dc.func = func;
            dc.args = args;
            dc.time = time;
            StartCoroutine(_laterCaller(dc));
            return dc;
        }

        /// <summary>
        /// Calls func directly inside the coroutine every time seconds until cancelled. An
        /// exception is logged and ends the loop for good.
        /// </summary>
        IEnumerator _loopCaller(DelayedCall dc)
        {
            while (!dc.cancelled){
                yield return new WaitForSeconds(dc.time);
                if(!dc.cancelled){
                    try
                    {
                        dc.func(dc.args);
                    }
                    catch (System.Exception err)
                    {
                        Log.getInstance().err(err);
                        break;
                    }
                }
            }        
        }

        /// <summary>
        /// The returned handle's cancelled flag stops the loop at its next wait.
        /// </summary>
        public DelayedCall LoopingCall(Action<object[]> func, float time, params object[] args){
            var dc = new DelayedCall();
            dc.func = func;
            dc.args = args;
            dc.time = time;
            StartCoroutine(_loopCaller(dc));
            return dc;
        }
    }
}
