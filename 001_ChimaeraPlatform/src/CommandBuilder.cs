/*
 * Turns the queued commands held in storage into JSON payloads for a name update.
 * GetValueForNameUpdate loads a name's queued commands and serializes as many as fit under
 * MAX_LENGTH, taken from the front. It remembers that prefix in ProcessedQueuedCommands so Clear
 * can later delete exactly what was sent. When even one command is too long, that command is split
 * into PartialCommand pieces. The stored queue is then rewritten with the pieces ahead of the
 * rest, and only the first piece is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;

namespace ChimaeraPlatform
{
    internal static class CommandBuilder
    {
        private const int MAX_LENGTH = 1800; // enough to not overflow a standard CVT value
        /// <summary>
        /// BaseCommandHandler.Init deserializes with these same settings, so the null omission and
        /// the Guid converter apply on both sides.
        /// </summary>
        internal static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            StringEscapeHandling = StringEscapeHandling.Default,
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.None,
            Converters = new System.Collections.Generic.List<JsonConverter> { new GuidConverter() }
        };

        // for clearing commands on the next block after issuing the chain update
        private static List<QueuedCommand> ProcessedQueuedCommands = new List<QueuedCommand>();
        /// <summary>
        /// Number of leading commands taken into the current payload; the loop counts it down and
        /// the split branch adjusts it.
        /// </summary>
        private static int toClearCount;

        internal static int CommandCount => QueuedCommands.Count();
        internal static bool HasValue => QueuedCommands.Any();
        internal static void Clear()
        {
            // The sent commands are deleted from storage before the in-memory list is dropped, so
            // Clear belongs after the update carrying them has gone out.
            ProcessedQueuedCommands.DestroyAll(true);
            ProcessedQueuedCommands.Clear();
        }

        /// <summary>
        /// Wraps a single command in a CommandMessage, without the NameUpdateMessage envelope used
        /// for name updates.
        /// </summary>
        internal static string GetValueForCommand(Command command)
        {
            CommandMessage message = new CommandMessage { Commands = new List<Command> { command } };
            string json = JsonConvert.SerializeObject(message, Formatting.None, SerializerSettings);
            return json;
        }

        internal static IEnumerable<QueuedCommand> QueuedCommands =>
            StorageService.Load<QueuedCommand>(false);

        internal struct OutboundNameUpdate
        {
            internal string name;
            internal string value;
            internal decimal cost;
            internal OutboundNameUpdate(string name)
            {
                this.name = name;
                this.value = string.Empty;
                this.cost = 0;
            }
        }
        internal static OutboundNameUpdate GetValueForNameUpdate(string name)
        {
            List<QueuedCommand> commands = StorageService.Load<QueuedCommand>(c => c.Name == name, false).ToList<QueuedCommand>();
            OutboundNameUpdate result = new OutboundNameUpdate(name);
            // Nothing is built unless at least one command has a non-negative priority; otherwise
            // the result keeps its empty value and zero cost.
            if (commands.Any(c => c.Priority >= 0))
            {
                toClearCount = commands.Count;
                // Trace: with five commands whose full payload is too long, it tries five, then
                // four, and so on, stopping at the first count that fits or at zero.
                do
                {
                    CommandMessage message = new CommandMessage { Commands = GetCommands(commands.GetRange(0, toClearCount)) };
                    ProcessedQueuedCommands = commands.GetRange(0, toClearCount);
                    result.value = JsonConvert.SerializeObject(new NameUpdateMessage { Game = message }, Formatting.None, SerializerSettings);
                    result.cost = message.Commands.Select(c => c.cost).Sum();

                    // break in the event that one Command alone overflows CVT value
                    if (result.value.Length > MAX_LENGTH && toClearCount == 1 && commands[0].Operation == -1)
                        break;
                    if (result.value.Length > MAX_LENGTH) // let's do some hocus pocus on this command ☟
                        toClearCount = toClearCount - 1;
                }
                while (result.value.Length > MAX_LENGTH && toClearCount > 0);

                // Reached when the loop counted down to zero, meaning not even the first command
                // fit on its own.
                if (toClearCount == 0 && commands.Count > 0)
                {
                    if (result.value.Length > MAX_LENGTH)
                    {
                        // The oversized first command is serialized and cut into PartialCommand
                        // pieces, and its row is destroyed. The pieces are then inserted, and the
                        // remaining commands are destroyed and reinserted after them. In the
                        // in-memory list the pieces go in front.
                        List<Command> split = PartialCommand.Split(JsonConvert.SerializeObject(commands[0].ToCommand(), Formatting.None, SerializerSettings));
                        ProcessedQueuedCommands = new List<QueuedCommand>();
                        commands[0].Destroy(false);
                        commands.RemoveAt(0);
                        var queuedCommands = ConvertToQueuedCommands(split, name);
                        commands.DestroyAll(false);
                        commands.ForEach(c => c.Id = 0); // reset the id's so we can insert them - if we don't do this they will go straight to "processed"
                        queuedCommands.ForEach(c => StorageService.Insert(c, true));
                        commands.InsertAll();
                        commands.InsertRange(0, queuedCommands);

                        // Only the first piece goes into this payload and into
                        // ProcessedQueuedCommands; the other pieces stay in storage for later
                        // calls.
                        CommandMessage message = new CommandMessage { Commands = GetCommands(queuedCommands.GetRange(0, 1)) };
                        ProcessedQueuedCommands.Add(queuedCommands[0]);
                        result.value = JsonConvert.SerializeObject(new NameUpdateMessage { Game = message }, Formatting.None, SerializerSettings);
                        result.cost = message.Commands.Select(c => c.cost).Sum();

                        Logger.LogWarning($"[CommandBuilder] Batched over sized command into {split.Count} pieces!");
                    }
                    // Raises the count back to one after the loop ran it down to zero, matching
                    // the single command or piece now recorded as processed.
                    toClearCount++;
                }
                if (toClearCount < commands.Count)
                {
                    Logger.Log($"Sending {ProcessedQueuedCommands.Count} Commands from {name}. {commands.Count - ProcessedQueuedCommands.Count} remain.");
                }
            }
            return result;
        }

        internal static bool HasValueForName(string name) => StorageService.Load<QueuedCommand>(c => c.Name == name, false).Any();

        private static List<QueuedCommand> ConvertToQueuedCommands(List<Command> commands, string name) => commands.Select(c => QueuedCommand.FromCommand(c, name)).ToList();
        private static List<Command> GetCommands(List<QueuedCommand> queuedCommands) => queuedCommands.Select(q => q.ToCommand()).ToList();
    }
}
