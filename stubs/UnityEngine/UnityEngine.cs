// A plain stand-in for Unity's engine (the host, not rebuilt here): only the members that src/ calls.
// The host's logging is written to standard error.
namespace UnityEngine
{
	using System;

	/// <summary>
	/// The base of every engine object.
	/// </summary>
	public class Object
	{
	}

	/// <summary>
	/// The base of every script component; the host calls its OnEnable and OnDisable.
	/// </summary>
	public class MonoBehaviour : Object
	{
	}

	/// <summary>
	/// Marks a static method that the host calls once at start.
	/// </summary>
	[AttributeUsage( AttributeTargets.Method )]
	public class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
	}

	/// <summary>
	/// The host's log.
	/// </summary>
	public static class Debug
	{
		/// <summary>
		/// Logs an error about <c>context</c>.
		/// </summary>
		public static void LogError( object message, Object context )
		{
			Console.Error.WriteLine( "Error: {0} ({1})", message, context );
		}

		/// <summary>
		/// Logs a formatted error.
		/// </summary>
		public static void LogErrorFormat( string format, params object[] args )
		{
			Console.Error.WriteLine( "Error: " + string.Format( format, args ) );
		}

		/// <summary>
		/// Logs an exception.
		/// </summary>
		public static void LogException( Exception exception )
		{
			Console.Error.WriteLine( "Exception: " + exception );
		}
	}
}
