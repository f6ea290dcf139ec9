namespace CalmCentral
{
	using System;
	
	/// <summary>
	/// Attribute placed on classes/methods/etc to flag them with AOT preservation so the Unity IL2CPP compiler does not strip them out.
	/// </summary>
	[AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Field, Inherited=false)]
	public class PreserveAttribute : Attribute
	{
	}
}
