using Newtonsoft.Json.Linq;
using SQLite;

namespace ChimaeraPlatform.Models
{
    /// <summary>
    /// A submitted command waiting to be sent in a name update of the sending name.
    /// </summary>
    [Table("QueuedCommands")]
    public class QueuedCommand : AutoIncrementedTable
    {
        public string Name { get; set; }

        public int Operation { get; set; }

        public int Priority { get; set; }

        public decimal Cost { get; set; }

        /// <summary>
        /// The command's message as JSON.
        /// </summary>
        public string Message { get; set; }

        [Ignore]
        public ChimaeraPlayer TargetPlayer => Chimaera.GetOrCreatePlayer(Name, false);

        public static QueuedCommand FromCommand(Command command, string name) => new QueuedCommand
        {
            Name = name,
            Operation = command.operation,
            Priority = command.priority,
            Cost = command.cost,
            Message = command.Value,
        };

        public Command ToCommand() => new Command(Operation, new JRaw(Message)) { priority = Priority, cost = Cost };
    }
}
