/*
 * Defines the unit of work sent to Chimaera: an integer operation code paired with a message
 * object, serialized under the keys "o" and "m". Submit builds one with a priority and a CHI cost
 * and passes it to Chimaera.SubmitCommand. PartialCommand.Split cuts long JSON into numbered
 * chunks, each wrapped in a command with operation -1. GuidConverter writes Guids as unpadded
 * base64 and the empty Guid as "". The static IsPending and IsReorganizing flags are read by
 * StorageService.
 */
using ChimaeraPlatform.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChimaeraPlatform
{
	public class Command
	{
		[JsonProperty(PropertyName = "o", Required = Required.Always)]
		internal int operation;

		[JsonProperty(PropertyName = "m", Required = Required.Always)]
		internal object message;

		// cost of this command in CHI (0 if free)
		[JsonIgnore]
		internal decimal cost;

		internal int priority;

		/// <summary>
		/// StorageService reads this flag: while it is true, writes go to the in-memory pending
		/// connection and stored rows are stamped as pending.
		/// </summary>
		public static bool IsPending { get; set; }

		/// <summary>
		/// While true, StorageService.Destroy steps a table's autoincrement counter back when the
		/// row with the highest id is removed.
		/// </summary>
		public static bool IsReorganizing { get; set; }

		[JsonIgnore]
		internal string Value
		{
			get
			{
                // Only the message is serialized here, not the operation code.
                return JsonConvert.SerializeObject(message, Formatting.None, CommandBuilder.SerializerSettings);
			}
		}

		public Command()
		{

		}

		public Command(object operation, object message)
		{
			// Unboxing to int needs a boxed int or a value of an int-backed enum; anything else
			// throws InvalidCastException.
			this.operation = (int)operation;
			this.message = message;
		}

		[JsonIgnore]
		public static decimal availableCoins;
		// validate that this player has available CHI for the cost of a command.
		public static bool ValidateCHISpend(decimal amount)
		{
			availableCoins -= amount;
			return availableCoins >= 0;
		}

		public static void Submit(object operation, object message, int priority = 0, decimal cost = 0)
		{
			var command = new Command
			{
				operation = (int)operation,
				message = message,
				priority = priority,
				cost = cost,
			};


			Chimaera.SubmitCommand(command);
		}
	}

    [SQLite.Table("PartialCommands")]
	public class PartialCommand : AutoIncrementedTable
	{
		private const int PART_SIZE = 1700;

		[JsonIgnore]
		[SQLiteNetExtensions.Attributes.ForeignKey(typeof(ChimaeraPlayer))]
		public string PlayerId { get; set; }

		[JsonProperty("r")]
		public int Remain { get; set; }

		[JsonProperty("d")]
		public string Data { get; set; }

		public static List<Command> Split(string json)
		{
			var commands = new List<Command>();

			// Number of parts, rounded up. 3500 characters gives 2 full parts plus a 100-character
			// remainder, so 3 parts, and Remain counts down 2, 1, 0 so the last part carries 0.
			// Empty input yields an empty list.
			int number = json.Length / PART_SIZE;
			if (json.Length % PART_SIZE != 0)
				number++;

			for (int i = 0; i < json.Length; i += PART_SIZE)
			{
				// Double quotes in each chunk become '|', and the last chunk may be shorter than
				// PART_SIZE.
				commands.Add(new Command
				{
					operation = -1,
					message = new PartialCommand
					{
						Remain = --number,
						Data = json.Substring(i, Math.Min(PART_SIZE, json.Length - i)).Replace('"', '|')
					},
				});
			}

			return commands;
		}
	}

	// we'll read "" as Guid.Empty and write Guid.Empty as ""
	class GuidConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Guid) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return Guid.Empty;
                case JsonToken.String:
                    var str = reader.Value as string;
                    if (string.IsNullOrEmpty(str))
                    {
                        return Guid.Empty;
                    }

                    // 36 characters is the hyphenated text form. Anything else is taken as the
                    // 22-character unpadded base64 that WriteJson produces, and its "==" padding
                    // is restored before it is decoded into 16 bytes.
                    if (str.Length == 36)
                        return new Guid(str);

                    if (!str.EndsWith("=="))
                        str += "==";

                    var data = Convert.FromBase64String(str);
                    return new Guid(data);
                default:
                    throw new ArgumentException("Invalid token type");
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (Guid.Empty.Equals(value))
            {
                writer.WriteValue("");
                return;
            }
            // 16 bytes encode to 24 base64 characters ending in "=="; the padding is trimmed here,
            // leaving 22.
            writer.WriteValue(Convert.ToBase64String(((Guid)value).ToByteArray()).TrimEnd('='));
        }
    }
}
