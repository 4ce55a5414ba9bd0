/*
 * Starts and tracks a Chimaera platform game from Unity. OnInitialize fills in the storage folder
 * and installs the platform callbacks on clientConfiguration. It then starts a coroutine that
 * calls Chimaera.Initialize once that folder exists. When the platform reports ready, the game is
 * started and its state is pushed into a reactive property, which State and StateAsObservable
 * expose. The wallet and first-launch callbacks pass control to the scene by firing global CAT
 * events at the end of a frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using ChimaeraWrapper.Data;
using EldeVia;
using EldeVia.CAT;
using UniRx;
using UnityEngine;

// ReSharper disable once CheckNamespace
[CreateAssetMenu(fileName="Chimaera Game Configuration", menuName="Chimaera/Game Config", order=1)]
public class ChimaeraGameConfiguration : ScriptableObject, IChimaeraGameConfiguration
{
    public string gameIdentifier;
    
    public string Name
    {
        get { return Application.productName; }
    }

    public string Identifier
    {
        get { return gameIdentifier; }
    }
}

// ReSharper disable once CheckNamespace
public abstract class ChimaeraGameService<G, S> : ServiceBehaviour, IChimaeraGameService<G, S> 
        where G : ChimaeraGame<S>, new()
        where S : ChimaeraGameState
{
    public ChimaeraClientConfiguration clientConfiguration;
    
    public ChimaeraGameConfiguration gameConfiguration;
    
    public StorageServiceSettings storageServiceSettings;
    
    public WalletSettings walletSettings;
    
    
    /// <summary>
    /// Holds default(S), which is null, until the platform-initialized callback starts the game.
    /// </summary>
    private readonly ReactiveProperty<S> state = new ReactiveProperty<S>();

    protected ChimaeraGameService()
    {
    }

    public void Initialize(Conductor conductor)
    {

        OnInitialize();
    }

    /// <summary>
    /// Returns an already succeeded Deferred, because Chimaera.StopGame has finished by the time it
    /// is built.
    /// </summary>
    public Deferred Stop()
    {
        Chimaera.StopGame();
        return Deferred.Succeed(true);
    }
    
    public S State
    {
        get { return state.Value; }
    }

    public IObservable<S> StateAsObservable()
    {
        return state;
    }

    protected virtual void OnInitialize()
    {
        // An empty or missing folder setting falls back to Application.persistentDataPath, which
        // WaitUntilGameReady then waits on.
        storageServiceSettings.folder = string.IsNullOrEmpty(storageServiceSettings.folder) 
                ? Application.persistentDataPath : storageServiceSettings.folder;
        
        // Starts the game once the platform is ready, then mirrors every model update into the state.
        // The state object never changes, so each update is pushed with a forced notification.
        clientConfiguration.ChimaeraPlatformInitialized = () =>
        {
            var game = Chimaera.StartGame<G>(gameConfiguration);
            state.SetValueAndForceNotify(game.State);

            Chimaera.OnModelUpdated += () => { state.SetValueAndForceNotify(game.State); };
        };

        clientConfiguration.WalletNotRunningDelegate = tryAgain =>
        {
            Debug.Log("THE WALLET IS NOT RUNNING...HANDLE IT!");
            if (this.gameObject == null)
            {
                return;
            }
            
            StartCoroutine(WaitToFireMessage("OnWalletNotRunning"));
        };

        clientConfiguration.FirstLaunchDelegate = callback =>
        {
            Debug.Log("FIRST TIME USER DETECTED...HANDLE IT!");

            var names = Chimaera.GetLocalNames();
            if (names.Count() > 0)
            {
                // Takes the first local name whose Name is non-empty; if every name is empty, the
                // player is asked, just as when no names exist.
                var firstName = names.Select<ChimaeraName, string>(n => n.Name).FirstOrDefault(n => !string.IsNullOrEmpty(n));
                if (!string.IsNullOrEmpty(firstName))
                {
                    Debug.LogFormat("Providing name to the library: {0}.", firstName);
                    callback(new FirstLaunchConfiguration
                    {
                        playerName = firstName
                    });
                    // The callback runs once: the player is not asked for another name.
                    return;
                }
            }
            
            // Without a local name the player is asked; FirstLaunchResolvedAction raises the event
            // with the player's chosen configuration.
            CATEventManager.SubscribeGlobal("FirstLaunchResolved", (CATEvent e) =>
            {
                callback((FirstLaunchConfiguration)e.data);
            }, true);
            // The event fires at the end of the frame, after the FirstLaunchResolved subscription
            // above is in place.
            StartCoroutine(WaitToFireMessage("OnFirstLaunch"));
        };

        // The callbacks above are assigned before this coroutine starts, so they are set by the
        // time Chimaera.Initialize receives clientConfiguration.
        StartCoroutine(WaitUntilGameReady());
    }

    private IEnumerator WaitUntilGameReady()
    {
        // WaitUntil re-checks every frame, so Chimaera.Initialize is delayed until the storage
        // folder exists on disk.
        var wait = new WaitUntil(() => System.IO.Directory.Exists(storageServiceSettings.folder));
        yield return wait;
        
        Chimaera.Initialize(clientConfiguration, storageServiceSettings, walletSettings, new CalculatorLogger());
    }
    
    private IEnumerator WaitToFireMessage(string eventName)
    {
        // Firing waits for the end of the current frame, and the event carries this service as its
        // data.
        yield return new WaitForEndOfFrame();
        CATEventManager.FireGlobalEvent(this.gameObject, eventName, this);
    }
}
