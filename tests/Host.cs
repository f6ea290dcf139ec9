// Communicator's state is static and shared by the whole run, and the log is standard error.
[assembly: Xunit.CollectionBehavior( DisableTestParallelization = true )]

namespace CalmCentral.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using UnityEngine;
	
	/// <summary>
	/// Plays Unity's part, as the example start does, and reads what the stand-in logs.
	/// </summary>
	internal static class Host
	{
		/// <summary>
		/// What the first start logged.
		/// </summary>
		internal static string FirstStartLog;
		
		/// <summary>
		/// Calls every [RuntimeInitializeOnLoadMethod] method of the library, as Unity does at start; returns what was logged.
		/// </summary>
		internal static string Start()
		{
			var log = Errors( () =>
			{
				foreach ( var type in typeof(Communicator).Assembly.GetTypes() )
				{
					foreach ( var method in type.GetMethods( BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic ) )
					{
						if ( method.IsDefined( typeof(RuntimeInitializeOnLoadMethodAttribute), false ) )
							method.Invoke( null, null );
					}
				}
			} );
			FirstStartLog = FirstStartLog ?? log;
			return log;
		}
		
		/// <summary>
		/// Calls a component's <c>OnEnable</c> or <c>OnDisable</c>, as Unity does.
		/// </summary>
		internal static void Send( MonoBehaviour behaviour, string message )
		{
			behaviour.GetType().GetMethod( message, BindingFlags.Instance | BindingFlags.NonPublic ).Invoke( behaviour, null );
		}
		
		/// <summary>
		/// Runs <c>action</c> and returns what it logged to standard error.
		/// </summary>
		internal static string Errors( Action action )
		{
			var old = Console.Error;
			var writer = new StringWriter();
			Console.SetError( writer );
			try
			{
				action();
			}
			finally
			{
				Console.SetError( old );
			}
			return writer.ToString();
		}
	}
	
	/// <summary>
	/// A listener that records each message as "channel sender message args", or throws; then runs <c>Then</c>.
	/// </summary>
	internal sealed class Recorder : IComChannelListener
	{
		internal readonly List<string> Got = new List<string>();
		internal bool Throws;
		internal Action Then;
		
		public void OnComMessageReceived( ComChannel channel, ComUser sender, int messageID, object[] args )
		{
			Record( channel, sender, messageID, args );
		}
		
		public void OnComMessageReceived( ComChannel channel, ComUser sender, string messageName, object[] args )
		{
			Record( channel, sender, messageName, args );
		}
		
		private void Record( ComChannel channel, ComUser sender, object message, object[] args )
		{
			if ( this.Throws )
				throw new InvalidOperationException( "the listener failed" );
			this.Got.Add( string.Format( "{0} {1} {2} {3}", channel, sender, message, string.Join( ",", args ) ) );
			if ( this.Then != null )
				this.Then();
		}
	}
}
