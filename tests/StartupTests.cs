namespace CalmCentral.Tests
{
	using System;
	using System.Collections.Generic;
	using CalmCentral.Callbacks;
	using Xunit;
	
	/// <summary>
	/// Start-up and the reflection receivers, started as Unity starts the library.
	/// </summary>
	public class StartupTests
	{
		/// <summary>
		/// What the initializers and receivers below were called with, in order.
		/// </summary>
		internal static readonly List<string> Got = new List<string>();
		
		/// <summary>
		/// How often the working initializer ran.
		/// </summary>
		internal static int InitializerRuns;
		
		/// <summary>
		/// Start runs the initializers and makes the central users, whose receivers join their channels.
		/// </summary>
		[Fact]
		public void StartRunsInitializersAndMakesCentralUsers()
		{
			Host.Start();
			Assert.Equal( 1, InitializerRuns );
			var user = Communicator.FindUserByName( "T8.Receivers" );
			Assert.NotNull( user );
			Assert.Contains( user, Communicator.FindChannel( "T8.Chat" ).Users );
		}
		
		/// <summary>
		/// A failing initializer and a taken central user name are logged, the rest still run, and a second start changes nothing.
		/// </summary>
		[Fact]
		public void StartLogsFailuresAndRunsOnce()
		{
			Host.Start();
			Assert.Contains( typeof(FailingInitializer).FullName, Host.FirstStartLog );
			Assert.Equal( 1, InitializerRuns );
			
			// One twin takes the name; the other is logged and its receiver joins no channel.
			var twinA = Communicator.FindChannel( "T7.TwinA" );
			var twinB = Communicator.FindChannel( "T7.TwinB" );
			Assert.True( ( twinA == null ) != ( twinB == null ) );
			var loser = ( twinA == null ? typeof(TwinA) : typeof(TwinB) );
			Assert.Contains( "Registration from type: " + loser.FullName, Host.FirstStartLog );
			
			Assert.Equal( "", Host.Start() );
			Assert.Equal( 1, InitializerRuns );
		}
		
		/// <summary>
		/// Receivers get the sender's name and the arguments converted, defaulted or dropped, the "any" ones first.
		/// </summary>
		[Fact]
		public void ReceiversGetConvertedArguments()
		{
			Host.Start();
			var sender = Communicator.RegisterUser( "T8.Sender", null );
			var chat = Communicator.FindChannel( "T8.Chat" );
			Got.Clear();
			
			chat.Broadcast( sender, 3, "12" );
			chat.Broadcast( sender, 3, null, "note", "dropped" );
			chat.Broadcast( sender, "Greet", "hi" );
			Assert.Equal( new[]
			{
				"any T8.Sender 3 12", "score T8.Sender 12 ",
				"any T8.Sender 3 ,note,dropped", "score T8.Sender 0 note",
				"any T8.Sender Greet hi", "greet T8.Sender hi",
			}, Got );
		}
		
		/// <summary>
		/// A method of the wrong signature is not joined, and a receiver whose argument can't be converted is logged.
		/// </summary>
		[Fact]
		public void ReceiversOfWrongSignatureOrArgumentsAreLogged()
		{
			Host.Start();
			Assert.Contains( "[WrongSignature]", Host.FirstStartLog );
			var sender = Communicator.RegisterUser( "T8.Wrong", null );
			var chat = Communicator.FindChannel( "T8.Chat" );
			Got.Clear();
			
			chat.Broadcast( sender, 4, 1 );
			Assert.Equal( new[] { "any T8.Wrong 4 1" }, Got );
			var log = Host.Errors( () => chat.Broadcast( sender, 3, "twelve" ) );
			Assert.Contains( "static void (String, String)", log );
		}
	}
	
	[CommunicationInitializer]
	internal static class FailingInitializer
	{
		static FailingInitializer()
		{
			throw new InvalidOperationException( "the initializer failed" );
		}
	}
	
	[CommunicationInitializer]
	internal static class WorkingInitializer
	{
		static WorkingInitializer()
		{
			StartupTests.InitializerRuns++;
		}
	}
	
	[CentralUser( "T7.Twin" )]
	internal static class TwinA
	{
		[CentralAnyNamedMessage( "T7.TwinA" )]
		private static void OnAny( string sender, string messageName, object[] args )
		{
		}
	}
	
	[CentralUser( "T7.Twin" )]
	internal static class TwinB
	{
		[CentralAnyNamedMessage( "T7.TwinB" )]
		private static void OnAny( string sender, string messageName, object[] args )
		{
		}
	}
	
	[CentralUser( "T8.Receivers" )]
	internal static class Receivers
	{
		[CentralAnyOptimizedMessage( "T8.Chat" )]
		private static void OnAnyID( string sender, int messageID, object[] args )
		{
			StartupTests.Got.Add( string.Format( "any {0} {1} {2}", sender, messageID, string.Join( ",", args ) ) );
		}
		
		[CentralAnyNamedMessage( "T8.Chat" )]
		private static void OnAnyName( string sender, string messageName, object[] args )
		{
			StartupTests.Got.Add( string.Format( "any {0} {1} {2}", sender, messageName, string.Join( ",", args ) ) );
		}
		
		[CentralOptimizedMessage( "T8.Chat", 3 )]
		private static void OnScore( string sender, int score, string note )
		{
			StartupTests.Got.Add( string.Format( "score {0} {1} {2}", sender, score, note ) );
		}
		
		[CentralNamedMessage( "T8.Chat", "Greet" )]
		private static void OnGreet( string sender, string text )
		{
			StartupTests.Got.Add( string.Format( "greet {0} {1}", sender, text ) );
		}
		
		[CentralOptimizedMessage( "T8.Chat", 4 )]
		private static int WrongSignature( int value )
		{
			StartupTests.Got.Add( "wrong signature" );
			return value;
		}
	}
}
