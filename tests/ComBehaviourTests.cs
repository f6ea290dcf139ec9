namespace CalmCentral.Tests
{
	using Xunit;
	
	/// <summary>
	/// The component, enabled and disabled as Unity does.
	/// </summary>
	public class ComBehaviourTests
	{
		/// <summary>
		/// While enabled the component is a user on its channels that receives and broadcasts; disabled, it is gone.
		/// </summary>
		[Fact]
		public void EnabledBehaviourReceivesAndBroadcasts()
		{
			var behaviour = new Beacon();
			Host.Send( behaviour, "OnEnable" );
			var listener = new Recorder();
			var other = Communicator.RegisterUser( "T9.Other", null );
			Communicator.ListenToChannel( other, "T9.Band", listener );
			var band = Communicator.FindChannel( "T9.Band" );
			
			band.Broadcast( other, 1, "a" );
			band.Broadcast( other, "Call", "b" );
			behaviour.Broadcast( "T9.Band", 2, "c" );
			behaviour.Broadcast( band, "Answer", "d" );
			Host.Send( behaviour, "OnDisable" );
			
			Assert.Equal( new[] { "T9.Band T9.Other 1 a", "T9.Band T9.Other Call b" }, behaviour.Recorder.Got );
			var name = typeof(Beacon).FullName;
			Assert.Equal( new[] { "T9.Band " + name + " 2 c", "T9.Band " + name + " Answer d" }, listener.Got );
			Assert.Null( Communicator.FindUserByName( name ) );
		}
		
		/// <summary>
		/// A second instance fails to register and logs, its broadcasts are logged and dropped, and disabling frees the name.
		/// </summary>
		[Fact]
		public void SecondInstanceIsRefusedUntilTheFirstIsDisabled()
		{
			var first = new Twin();
			var second = new Twin();
			Host.Send( first, "OnEnable" );
			Assert.Contains( "Unable to register", Host.Errors( () => Host.Send( second, "OnEnable" ) ) );
			
			var listener = new Recorder();
			Communicator.ListenToChannel( Communicator.RegisterUser( "T9.Hearer", null ), "T9.Band", listener );
			Assert.Contains( "Unable to broadcast", Host.Errors( () => second.Broadcast( "T9.Band", "Lost" ) ) );
			Assert.Empty( listener.Got );
			
			Host.Send( first, "OnDisable" );
			Host.Send( second, "OnEnable" );
			Assert.NotNull( Communicator.FindUserByName( typeof(Twin).FullName ) );
			Host.Send( second, "OnDisable" );
		}
		
		/// <summary>
		/// A component on the "T9.Band" channel that records what reaches it.
		/// </summary>
		public class Beacon : ComBehaviour
		{
			internal readonly Recorder Recorder = new Recorder();
			
			protected override string[] ListenChannels
			{
				get { return new[] { "T9.Band" }; }
			}
			
			public override void OnComMessageReceived( ComChannel channel, ComUser sender, int messageID, object[] args )
			{
				this.Recorder.OnComMessageReceived( channel, sender, messageID, args );
			}
			
			public override void OnComMessageReceived( ComChannel channel, ComUser sender, string messageName, object[] args )
			{
				this.Recorder.OnComMessageReceived( channel, sender, messageName, args );
			}
		}
		
		/// <summary>
		/// A component type of which two instances are enabled.
		/// </summary>
		public class Twin : Beacon
		{
		}
	}
}
