/*
 * Marks classes whose static constructors Communicator runs once when the runtime loads, before
 * creating attributed users.
 */
namespace CalmCentral
{
	using System;
	
	/// <summary>
	/// Class-only and carries no data, since its presence alone is what Communicator checks.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class CommunicationInitializerAttribute : Attribute
	{
	}
}
