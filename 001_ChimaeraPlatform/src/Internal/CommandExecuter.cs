/*
 * Routes each decoded command to a handler class found by an attribute scan, runs that handler's
 * steps inside storage transactions, and records timing for each handler. ScanAssembly or
 * ResetHandlers must run before any command is executed, because GetCommandHandler reads the
 * shared operation-to-type map without a null check. Each lookup creates a fresh handler, which is
 * then initialized, validated and run. ProcessNameUpdate deserializes a JSON name update and feeds
 * each of its commands, with its position, to the processor it is given. It then records or
 * removes the processed txid. The static flags Command.IsPending and Command.IsReorganizing decide
 * whether the pending, the normal or the undo step runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using ChimaeraWrapper.Data.Interfaces;
using ChimaeraWrapper.Wrapper;
using Newtonsoft.Json;

namespace ChimaeraPlatform.Internal
{
    /// <summary>
    /// Running timing totals for one name in CommandStats. minTime starts at one hour and maxTime
    /// at zero, so the first recorded call under an hour replaces both.
    /// </summary>
    public class CommandStat
    {
        public int calls;
        public TimeSpan totalTime = new TimeSpan(0);
        public TimeSpan validateTime = new TimeSpan(0);
        public TimeSpan maxTime = new TimeSpan(0);
        public TimeSpan minTime = new TimeSpan(1, 0, 0);
    }

	/// <summary>
	/// Executes a Player's update from the chimaera transport system.   
	/// </summary>
	public static class CommandExecuter
    {
        public static Dictionary<string, CommandStat> CommandStats = new Dictionary<string, CommandStat>();

        /// <summary>
        /// All of the ICommandHandler's.
        /// </summary>
        static Dictionary<int, Type> handlers;

        /// <summary>
        /// Logs one line per entry. The average divides total seconds by calls, and calls is at
        /// least one for every entry, because both code paths that create an entry increment it
        /// immediately.
        /// </summary>
        public static void PrintStats()
        {
            Logger.Log("NAME - Total   # calls  Avg  Min Max Valid"); 
            foreach(KeyValuePair<string, CommandStat> pair in CommandStats)
            {
                Logger.Log(String.Format("{0} - {1} {2} {3} {4} {5} {6}", pair.Key, pair.Value.totalTime.TotalSeconds, pair.Value.calls, pair.Value.totalTime.TotalSeconds / pair.Value.calls, pair.Value.minTime.TotalSeconds, pair.Value.maxTime.TotalSeconds, pair.Value.validateTime.TotalSeconds));
            }
        }

        /// <summary>
        /// Adds one call's stopwatch readings to the named entry, creating the entry first if
        /// needed. Validation time is added only when a second stopwatch is passed. Example:
        /// readings of 2s and then 5s give calls 2, total 7s, min 2s and max 5s.
        /// </summary>
        public static void AddStat(string name, Stopwatch csw, Stopwatch vsw = null)
        {
            if (!CommandStats.ContainsKey(name))
            {
                CommandStats[name] = new CommandStat();
            }
            CommandStat stat = CommandStats[name];
            stat.calls++;
            stat.totalTime += csw.Elapsed;
            if (vsw != null)
                stat.validateTime += vsw.Elapsed;
            if (csw.Elapsed > stat.maxTime)
                stat.maxTime = csw.Elapsed;
            if (csw.Elapsed < stat.minTime)
                stat.minTime = csw.Elapsed;
        }

        /// <summary>
        /// Scans an assembly for a Dictionary<ChimaeraCommand, ICommandHandler> 
        /// Handlers are CommandHandlerAttribute decorated classes 
        /// </summary>
        internal static void ScanAssembly(Assembly assembly)
        {
            Type commandHandlerAttribute = typeof(CommandHandlerAttribute);
            // Returns null for a type without the attribute; it is only applied to types already
            // filtered by IsDefined.
            Func<Type, CommandHandlerAttribute> getCommandHandler = (type) => Attribute.GetCustomAttribute(type, commandHandlerAttribute) as CommandHandlerAttribute;

            Logger.Log($"[Command Executer] Scanning Assembly {assembly.GetName()}.");

            // Keeps the registrations from earlier scans, so several assemblies can register into
            // one map.
            if (handlers == null)
                handlers = new Dictionary<int, Type>();

            // ToDictionary throws if two types in this one assembly declare the same command.
            // Duplicates across assemblies are handled by the loop below instead.
            Dictionary<int, Type> assemblyHandlers = assembly.GetTypes().
                Where(t => Attribute.IsDefined(t, commandHandlerAttribute)).
                ToDictionary(t => getCommandHandler(t).command);

            foreach (KeyValuePair<int, Type> pair in assemblyHandlers)
            {
                // The first registration wins: a command already registered from an earlier
                // assembly is logged and skipped.
                if (handlers.ContainsKey(pair.Key))
                {
                    Logger.LogError($"Duplicate Command Handler ignored: {pair.Key}");
                    continue;
                }

                handlers.Add(pair.Key, pair.Value);
            }

            // Count is the total across all scans so far, not just this assembly.
            Logger.Log($"[Command Executer] Registered {handlers.Count} Command Handlers.");
        }

        /// <summary>
        /// Replaces the map with an empty one, dropping every registration until ScanAssembly runs
        /// again.
        /// </summary>
        internal static void ResetHandlers()
        {
            handlers = new Dictionary<int, Type>(); 
        }

        /// <summary>
        /// Pre-flight for an outbound command: it checks the balance, then validates the handler
        /// and runs its pending step in a transaction. Returns true only when validation passes,
        /// Command.IsPending is set, ExecutePending does not throw and the handler reports no
        /// Error.
        /// </summary>
        internal static bool TrySubmit(ChimaeraPlayer player, Command command)
        {
            // Only commands with a positive cost are checked against the balance.
            if(command.cost > 0)
            {
                //need to look at cost of outstanding commands
                decimal queued = StorageService.Load<QueuedCommand>(c => c.Cost > 0).Select<QueuedCommand, decimal>(c => c.Cost).Sum();
                // Subtracts the cost of every queued command with a positive cost from the wallet
                // balance. Example: a balance of 10 with queued costs 3 and 4 leaves 3, so a
                // command costing 5 is refused.
                decimal adjustedCHI = Chimaera.Wallet.WithConnector<decimal>((ChimaeraConnector c) => c.GetBalance()) - queued;
                if (adjustedCHI < command.cost)
                {
                    Logger.Log($"[Chimarea] Insufficient CHI. {adjustedCHI} (adjusted)");
                    return false;
                }
            }                

            ICommandHandler handler = GetCommandHandler(command);
            if (handler != null)
            {
                // A submitted command is handled on its own, so it gets index 0 rather than a
                // position within a batch.
                handler.Init(player, command.Value, 0);

                // When IsPending is unset, the handler is validated but nothing runs, and the
                // method falls through to return false.
                if (handler.Validate() && Command.IsPending)
                {
                    try
                    {
                        StorageService.RunInTransaction(handler.ExecutePending);
						// Error is read after ExecutePending returns, so a handler that sets it
						// fails the submission even though nothing was thrown.
						if (handler.Error)
							return false;
                        Logger.Log($"[CommandExecuter] Sucessful submission of outbound command: {command.operation}.");
						return true;
                    }
                    catch(Exception exc)
                    {
                        Logger.LogException(exc);
                        Logger.LogError($"[CommandExecuter] Problem submitting outbound command: {command.operation}.");
						return false;
                    }

                }
            }
			return false;
        }

        /// <summary>
        /// These three wrappers only choose which handler step ExecuteCommandInternal runs. While
        /// Command.IsPending is set, that method runs ExecutePending whatever step was chosen.
        /// </summary>
        internal static void ExecuteUpdate(ChimaeraPlayer player, Command command, int index)
        {
            ExecuteCommandInternal(player, command, (c) => c.ExecuteUpdate, index);
        }

        internal static void ExecutePending(ChimaeraPlayer player, Command command, int index = 0)
        {
            ExecuteCommandInternal(player, command, (c) => c.ExecutePending, index);
        }

        internal static void ExecuteUndo(ChimaeraPlayer player, Command command, int index)
        {
            ExecuteCommandInternal(player, command, (c) => c.ExecuteUndo, index);
        }

        /// <summary>
        /// Runs every command of one name update through processor. chi is exposed through
        /// Command.availableCoins during the loop and reset to zero after it. Returns early,
        /// processing nothing, when the txid is missing or, outside a reorganization, when the txid
        /// is already recorded.
        /// </summary>
        internal static void ProcessNameUpdate(IChimaeraName update, CommandExecutionDelegate processor, decimal chi = 0)
        {
            if (String.IsNullOrEmpty(update.Txid))
            {
                Logger.LogError("Attempting to process an update with no txid. " + update.Name + ": " + update.Value);
                return;
            }

            //unless we are processing a reorganization, we need
            //to make sure we haven't proccessed this update before
            if (!Command.IsReorganizing)
            {
                // This check is skipped during a reorganization because the update being undone is
                // one already recorded as processed.
                if (StorageService.GetIsNameUpdateAlreadyProcessed(update.Txid))
                    return;
            }
            
            try
            {
                // Any exception from here on, such as malformed JSON or a message without Game, is
                // caught below, and the update is skipped with a warning.
                var message = JsonConvert.DeserializeObject<NameUpdateMessage>(update.Value, CommandBuilder.SerializerSettings);

                Logger.Log($"[Chimaera] Processing {(update.Op?.Replace('_', ' ') ?? "unknown update")}. {update.Name} ({update.Txid}): {update.Value}");

                // A player first seen in a name update is not a local player being loaded, so the
                // game is not told: it would write pending rows in the middle of the block.
                ChimaeraPlayer player = Chimaera.GetOrCreatePlayer(update.Name, false);

                int index = 0;

                // Reversing the list makes the last command applied the first one undone.
                if (Command.IsReorganizing) // reverse the order of commands
                {
                    message.Game.Commands.Reverse();
                }

                Command.availableCoins = chi;
                if (Command.IsReorganizing)
                {
                    // Indices still match the original order. With three commands reversed to c2,
                    // c1, c0, the pre-decrement passes 2, 1, 0. The forward branch passes 0, 1, 2.
                    index = message.Game.Commands.Count();
                    message.Game.Commands.ForEach(c => processor(player, c, --index));
                }
                else
                    message.Game.Commands.ForEach(c => processor(player, c, index++));
                Command.availableCoins = 0;

                //we only track this information while we're running,
                //since we don't store state we can't track it in reorgs
                if (Command.IsReorganizing)
                {
                    // Drops this txid's processed record, reversing the insert made on the forward
                    // pass.
                    StorageService.DestroyProcessedNameUpdate(update.Txid);
                }
                else
                {
                    // When FromNameUpdate returns null, nothing is recorded for this txid.
                    var pnu = ProcessedNameUpdate.FromNameUpdate(update);
                    if (pnu == null)
                        return;
                    pnu.Insert();
                }
            }

            catch (System.Exception e)
            {
                //we can't stop the game over a bad game update, just ignore it
                Logger.LogWarning($"[Chimaera] Skipping malformed Name Update for {update.Name}. Reason: {e.Message}\nStacktrace: {e.StackTrace}\nJSON: {update.Value}");
            }
        }

        /// <summary>
        /// Finds the ICommandHandler for a given command op.
        /// </summary>
        /// <param name="command">The command to find a handler for.</param>
        static ICommandHandler GetCommandHandler(Command command)
        {
            var operation = command.operation;

            if (handlers.ContainsKey(operation))
            {
                // A new handler is created for each command, so fields set during Validate live
                // only for this one command.
                return Activator.CreateInstance(handlers[operation]) as ICommandHandler;
            }
            else
            {
                Logger.LogError($"[Command Executer] No handler found for command operation: {operation}");
                return null;
            }
        }

        /// <summary>
        /// Executes a given method on a player.
        /// </summary>
        /// <param name="player">The player to execute the command on.</param>
        /// <param name="command">The command to find the handler for.</param>
        /// <param name="method">The method we intend to run.</param>
        static void ExecuteCommandInternal(ChimaeraPlayer player, Command command, 
            Func<ICommandHandler, Action> method, int index)
        {
            // A missing handler only produces log lines. No exception is raised and no stats are
            // recorded.
            ICommandHandler handler = GetCommandHandler(command);

            if(handler != null)
            {
                handler.Init(player, command.Value, index);
                Stopwatch validate = new Stopwatch();
                Stopwatch generic = new Stopwatch();
                validate.Start();
                generic.Start();
                // During a reorganization, validation is skipped, so the step runs for every
                // command that has a handler. Both stopwatches start before Validate, so the
                // generic time includes validation.
                if (Command.IsReorganizing || handler.Validate())
                {
                    validate.Stop();
                    // IsPending overrides the step passed in through method.
                    if (Command.IsPending)
                    {
                        Logger.Log($"[CommandExecuter] Processing pending command: {command.operation}");
                        StorageService.RunInTransaction(handler.ExecutePending);
                    }
                    else
                    {
                        Logger.Log($"[CommandExecuter] Processing command: {command.operation}");
                        StorageService.RunInTransaction(method(handler));
                    }
                    generic.Stop();
                }
                else
                {
                    // A rejected command still counts as a call in the stats below, using the
                    // stopwatch readings taken so far.
                    Logger.LogWarning($"[CommandExecuter] Processing of command is not valid: {command.operation}");
                }
                // Same bookkeeping as AddStat, keyed by the handler's class name.
                if (!CommandStats.ContainsKey(handler.GetType().Name))
                {
                    CommandStats[handler.GetType().Name] = new CommandStat();
                }
                CommandStat stat = CommandStats[handler.GetType().Name];
                stat.calls++;
                stat.totalTime += generic.Elapsed;
                stat.validateTime += validate.Elapsed;
                if (generic.Elapsed > stat.maxTime)
                    stat.maxTime = generic.Elapsed;
                if (generic.Elapsed < stat.minTime)
                    stat.minTime = generic.Elapsed;
            }
            else
            {
                Logger.LogWarning($"[CommandExecuter] No command handler for: {command.operation}");
            }
        }
    }
}
