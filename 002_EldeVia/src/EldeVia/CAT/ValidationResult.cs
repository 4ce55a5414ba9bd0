/*
 * Holds one validation finding: its severity, the field or child name it concerns, a message, and
 * the component it belongs to. Warning and Error are shortcuts for the full constructor.
 * CATComponent.ValidateField later overwrites name and component on nested results, so these
 * fields can change after creation.
 */
namespace EldeVia.CAT
{
	public class ValidationResult
	{
		public ValidationResultType type;
		
		public string name;
		public string message;
		
		public CATComponent component;

		public ValidationResult()
		{
			
		}
			
		public ValidationResult (ValidationResultType type, string name, string message, CATComponent component)
		{
			this.type = type;
			this.name = name;
			this.message = message;
			this.component = component;
		}

		public static ValidationResult Warning(CATComponent component, string name, string message)
		{
			return new ValidationResult(ValidationResultType.Warning, name, message, component);
		}

		public static ValidationResult Error(CATComponent component, string name, string message)
		{
			return new ValidationResult(ValidationResultType.Error, name, message, component);
		}
	}
}
