/*
 * Contract for an authored item: a Guid, create, update, delete and string validation.
 */
using System;
using UnityEngine;

public interface IAuthorable
{
	Guid AuthoredId { get; }

	void Create();
	void Update();
	void Delete();

	string Validate();
}
