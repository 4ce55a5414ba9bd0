using ChimaeraPlatform.Models;

namespace ChimaeraPlatform.Interfaces
{
    public interface ICommandHandler
    {
        /// <summary>
        /// Called before Validate and the Execute methods, so handlers can read the player, raw
        /// object and index.
        /// </summary>
        void Init(ChimaeraPlayer player, string obj, int index);

        bool Validate();

        /// <summary>
        /// Set when the handler reported a command error.
        /// </summary>
        bool Error { get; }

        void ExecutePending();

        void ExecuteUpdate();

        void ExecuteUndo();
    }
}
