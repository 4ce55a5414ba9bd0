/*
 * Base for typed command handlers. Init turns the raw JSON message into T using the shared
 * CommandBuilder settings, and records the player and the index. Subclasses supply the validate,
 * pending, update and undo steps. SendCommandError always marks the handler as errored. It reports
 * to Chimaera.HandleCommandError only when the target player's name matches one of the local
 * names.
 */
using Newtonsoft.Json;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Interfaces;

namespace ChimaeraPlatform
{
    public abstract class BaseCommandHandler<T> : ICommandHandler
    {
        protected T Message { get; private set; }
        protected ChimaeraPlayer TargetPlayer { get; private set; }
        protected int Index { get; private set; }
        public bool Error { get; private set; }

        public void Init(ChimaeraPlayer player, string message, int index)
        {
            // Message, TargetPlayer and Index keep their default values until Init runs, so
            // subclass steps depend on Init being called first.
            Message = JsonConvert.DeserializeObject<T>(message, CommandBuilder.SerializerSettings);
            TargetPlayer = player;
            Index = index;
        }

        public abstract bool Validate();
        public abstract void ExecutePending();
        public abstract void ExecuteUpdate();
        public abstract void ExecuteUndo();

        protected void SendCommandError(string command, string message)
        {
            Error = true;
            if (TargetPlayer == null) return;

            var names = Chimaera.GetLocalNames();
            if (names == null) return;

            bool isLocalPlayer = false;
            foreach (var n in names)
            {
                if (TargetPlayer.Name == n.Name)
                {
                    isLocalPlayer = true;
                    break;
                }
            }
            if (!isLocalPlayer) return;
            Chimaera.HandleCommandError(command, message + "\n\nReverting any conflicts.");
        }
    }
}
