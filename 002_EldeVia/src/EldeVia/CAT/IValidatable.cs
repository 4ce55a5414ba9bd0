/*
 * Contract for objects that validate themselves, returning a list of ValidationResult entries.
 */
using System.Collections.Generic;

namespace EldeVia.CAT {

	public interface IValidatable {
	    List<ValidationResult> Validate();
	}
}
