namespace Example
{
	using System;
	using System.Reflection;
	using CalmCentral;
	using CalmCentral.Callbacks;
	using UnityEngine;
	
	/// <summary>
	/// Plays Unity's part: runs the library's start-up methods, then enables and disables a component, while the game's
	/// scripts below talk on the "Chat" channel. Every line printed comes from code that the library called.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Starts the example.
		/// </summary>
		public static void Main()
		{
			// Unity calls every [RuntimeInitializeOnLoadMethod] method once at start.
			foreach ( var type in typeof(Communicator).Assembly.GetTypes() )
			{
				foreach ( var method in type.GetMethods( BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic ) )
				{
					if ( method.IsDefined( typeof(RuntimeInitializeOnLoadMethodAttribute), false ) )
						method.Invoke( null, null );
				}
			}
			
			// A game script registers a user with its own listener.
			var player = Communicator.RegisterUser( "Player", new PlayerListener() );
			Communicator.ListenToChannel( player, "Chat" );
			
			// Unity enables the component.
			var radio = new Radio();
			Invoke( radio, "OnEnable" );
			
			radio.Broadcast( "Chat", 7, "42", "dropped" );
			radio.Broadcast( "Chat", "Greet", "hello" );
			player.SendMessage( Communicator.FindChannel( "Chat" ), Communicator.FindUserByName( typeof(Radio).FullName ), "Whisper", "just for you" );
			Communicator.FindChannel( "Chat" ).Broadcast( player, "Reply", "hi radio" );
			
			// Unity disables the component.
			Invoke( radio, "OnDisable" );
		}
		
		/// <summary>
		/// Prints a message that reached a listener.
		/// </summary>
		public static void Print( string listener, ComChannel channel, ComUser sender, object message, object[] args )
		{
			Console.WriteLine( "{0}, on {1}: {2} sent {3} ({4})", listener, channel, sender, message, string.Join( ", ", args ) );
		}
		
		private static void Invoke( MonoBehaviour behaviour, string message )
		{
			behaviour.GetType().GetMethod( message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic ).Invoke( behaviour, null );
		}
	}
	
	/// <summary>
	/// Run once by the library at start.
	/// </summary>
	[CommunicationInitializer]
	public static class GameInitializer
	{
		static GameInitializer()
		{
			Console.WriteLine( "Initializer: the game's communication starts" );
		}
	}
	
	/// <summary>
	/// A user made by the library at start, whose static receivers join the "Chat" channel.
	/// </summary>
	[CentralUser( "Archive" )]
	public static class Archive
	{
		[CentralOptimizedMessage( "Chat", 7 )]
		private static void OnScore( string sender, int score )
		{
			Console.WriteLine( "Archive, message 7 from {0}: score {1}", sender, score );
		}
		
		[CentralNamedMessage( "Chat", "Greet" )]
		private static void OnGreet( string sender, string text )
		{
			Console.WriteLine( "Archive, Greet from {0}: {1}", sender, text );
		}
		
		[CentralAnyOptimizedMessage( "Chat" )]
		private static void OnAnyID( string sender, int messageID, object[] args )
		{
			Console.WriteLine( "Archive, any ID: {0} sent {1} ({2})", sender, messageID, string.Join( ", ", args ) );
		}
		
		[CentralAnyNamedMessage( "Chat" )]
		private static void OnAnyName( string sender, string messageName, object[] args )
		{
			Console.WriteLine( "Archive, any name: {0} sent {1} ({2})", sender, messageName, string.Join( ", ", args ) );
		}
	}
	
	/// <summary>
	/// A component that listens to the "Chat" channel while enabled.
	/// </summary>
	public class Radio : ComBehaviour
	{
		/// <inheritdoc/>
		protected override string[] ListenChannels
		{
			get { return new[] { "Chat" }; }
		}
		
		/// <inheritdoc/>
		public override void OnComMessageReceived( ComChannel channel, ComUser sender, int messageID, object[] args )
		{
			Program.Print( "Radio", channel, sender, messageID, args );
		}
		
		/// <inheritdoc/>
		public override void OnComMessageReceived( ComChannel channel, ComUser sender, string messageName, object[] args )
		{
			Program.Print( "Radio", channel, sender, messageName, args );
		}
	}
	
	/// <summary>
	/// The default listener of the player's user.
	/// </summary>
	public class PlayerListener : IComChannelListener
	{
		/// <inheritdoc/>
		public void OnComMessageReceived( ComChannel channel, ComUser sender, int messageID, object[] args )
		{
			Program.Print( "Player", channel, sender, messageID, args );
		}
		
		/// <inheritdoc/>
		public void OnComMessageReceived( ComChannel channel, ComUser sender, string messageName, object[] args )
		{
			Program.Print( "Player", channel, sender, messageName, args );
		}
	}
}
