namespace CalmCentral.Tests
{
	using System;
	using Xunit;
	
	/// <summary>
	/// Users, channels, membership and delivery, through the calls a game's scripts make.
	/// </summary>
	public class CommunicatorTests
	{
		/// <summary>
		/// Names are unique without regard to case, and unregistering frees the name.
		/// </summary>
		[Fact]
		public void UsersRegisterUnderUniqueNames()
		{
			var alice = Communicator.RegisterUser( "T1.Alice", new Recorder() );
			Assert.NotNull( alice );
			Assert.Same( alice, Communicator.FindUserByName( "t1.ALICE" ) );
			Assert.Null( Communicator.RegisterUser( "T1.ALICE", null ) );
			
			Assert.True( Communicator.UnregisterUser( alice ) );
			Assert.Null( Communicator.FindUserByName( "T1.Alice" ) );
			Assert.NotNull( Communicator.RegisterUser( "t1.alice", null ) );
		}
		
		/// <summary>
		/// Freed IDs go to new users, the oldest freed first.
		/// </summary>
		[Fact]
		public void FreedIDsGoToNewUsersOldestFirst()
		{
			var first = Communicator.RegisterUser( "T1.First", null );
			var second = Communicator.RegisterUser( "T1.Second", null );
			Assert.NotEqual( first.ID, second.ID );
			Communicator.UnregisterUser( second );
			Communicator.UnregisterUser( first );
			
			// IDs that earlier tests freed are handed out before these two.
			ComUser next = null;
			for ( int i = 0; i < 1000 && ( next == null || next.ID != second.ID ); ++i )
				next = Communicator.RegisterUser( "T1.Next" + i, null );
			Assert.Equal( second.ID, next.ID );
			// The old user object no longer owns its reused ID.
			Assert.False( Communicator.UnregisterUser( second ) );
			Assert.Same( next, Communicator.FindUserByName( next.Name ) );
			Assert.Equal( first.ID, Communicator.RegisterUser( "T1.Last", null ).ID );
		}
		
		/// <summary>
		/// A second unregister changes nothing, and null names are refused.
		/// </summary>
		[Fact]
		public void UnregisterTwiceGivesFalseAndNullNamesThrow()
		{
			var user = Communicator.RegisterUser( "T1.Twice", null );
			Assert.True( Communicator.UnregisterUser( user ) );
			Assert.False( Communicator.UnregisterUser( user ) );
			Assert.Throws<ArgumentNullException>( () => Communicator.RegisterUser( null, null ) );
			Assert.Throws<ArgumentNullException>( () => Communicator.FindUserByName( null ) );
		}
		
		/// <summary>
		/// Channels are found without regard to case and keep the first casing.
		/// </summary>
		[Fact]
		public void ChannelsAreFoundWithoutRegardToCase()
		{
			Assert.Null( Communicator.FindChannel( "T2.Lobby" ) );
			var lobby = Communicator.FindOrCreateChannel( "T2.Lobby" );
			Assert.Same( lobby, Communicator.FindOrCreateChannel( "t2.LOBBY" ) );
			Assert.Same( lobby, Communicator.FindChannel( "T2.lobby" ) );
			Assert.Equal( "T2.Lobby", lobby.Name );
			Assert.Contains( lobby, Communicator.GetAllChannels() );
			
			var user = Communicator.RegisterUser( "T2.User", null );
			Communicator.ListenToChannel( user, lobby );
			Assert.Equal( new[] { user }, lobby.Users );
		}
		
		/// <summary>
		/// Users join and leave channels by name or by channel, and unregistering leaves every channel.
		/// </summary>
		[Fact]
		public void UsersListenAndUnlisten()
		{
			var user = Communicator.RegisterUser( "T3.User", null );
			Assert.True( Communicator.ListenToChannel( user, "T3.Red" ) );
			var red = Communicator.FindChannel( "T3.Red" );
			var blue = Communicator.FindOrCreateChannel( "T3.Blue" );
			Assert.True( Communicator.ListenToChannel( user, blue, new Recorder() ) );
			Assert.Contains( user, red.Users );
			
			Assert.True( Communicator.UnlistenToChannel( user, "t3.red" ) );
			Assert.DoesNotContain( user, red.Users );
			Assert.True( Communicator.UnlistenToChannel( user, blue ) );
			Assert.False( Communicator.UnlistenToChannel( user, blue ) );
			
			Communicator.ListenToChannel( user, red );
			Communicator.ListenToChannel( user, blue );
			Communicator.UnregisterUser( user );
			Assert.Empty( red.Users );
			Assert.Empty( blue.Users );
		}
		
		/// <summary>
		/// A second listen changes nothing, and an unknown channel is not created by unlistening.
		/// </summary>
		[Fact]
		public void SecondListenKeepsTheFirstListener()
		{
			var user = Communicator.RegisterUser( "T3.Member", null );
			var sender = Communicator.RegisterUser( "T3.Sender", null );
			var first = new Recorder();
			var later = new Recorder();
			Assert.True( Communicator.ListenToChannel( user, "T3.Green", first ) );
			Assert.False( Communicator.ListenToChannel( user, "T3.Green", later ) );
			Communicator.FindChannel( "T3.Green" ).Broadcast( sender, 1 );
			Assert.Single( first.Got );
			Assert.Empty( later.Got );
			
			Assert.False( Communicator.UnlistenToChannel( user, "T3.Nowhere" ) );
			Assert.Null( Communicator.FindChannel( "T3.Nowhere" ) );
		}
		
		/// <summary>
		/// A broadcast by ID reaches every member but the sender, the per-channel listener before the default one.
		/// </summary>
		[Fact]
		public void BroadcastByIDReachesEveryMemberButTheSender()
		{
			var senderListener = new Recorder();
			var memberListener = new Recorder();
			var defaultListener = new Recorder();
			var channelListener = new Recorder();
			var sender = Communicator.RegisterUser( "T4.Sender", senderListener );
			var member = Communicator.RegisterUser( "T4.Member", memberListener );
			var picky = Communicator.RegisterUser( "T4.Picky", defaultListener );
			var news = Communicator.FindOrCreateChannel( "T4.News" );
			Communicator.ListenToChannel( sender, news );
			Communicator.ListenToChannel( member, news );
			Communicator.ListenToChannel( picky, news, channelListener );
			
			news.Broadcast( sender, 42, "a", 1 );
			Assert.Empty( senderListener.Got );
			Assert.Equal( new[] { "T4.News T4.Sender 42 a,1" }, memberListener.Got );
			Assert.Equal( new[] { "T4.News T4.Sender 42 a,1" }, channelListener.Got );
			Assert.Empty( defaultListener.Got );
			
			// A member that leaves while handling the message does not make the next one miss it.
			memberListener.Then = () => Communicator.UnlistenToChannel( member, news );
			news.Broadcast( sender, 43 );
			Assert.Equal( 2, channelListener.Got.Count );
		}
		
		/// <summary>
		/// A broadcast by name reaches every member but the sender.
		/// </summary>
		[Fact]
		public void BroadcastByNameReachesEveryMemberButTheSender()
		{
			var senderListener = new Recorder();
			var memberListener = new Recorder();
			var sender = Communicator.RegisterUser( "T5.Sender", senderListener );
			var member = Communicator.RegisterUser( "T5.Member", memberListener );
			Communicator.ListenToChannel( sender, "T5.News" );
			Communicator.ListenToChannel( member, "T5.News" );
			
			Communicator.FindChannel( "T5.News" ).Broadcast( sender, "Hello", "world" );
			Assert.Empty( senderListener.Got );
			Assert.Equal( new[] { "T5.News T5.Sender Hello world" }, memberListener.Got );
			
			var last = new Recorder();
			Communicator.ListenToChannel( Communicator.RegisterUser( "T5.Last", last ), "T5.News" );
			memberListener.Then = () => Communicator.UnlistenToChannel( member, "T5.News" );
			Communicator.FindChannel( "T5.News" ).Broadcast( sender, "Bye" );
			Assert.Single( last.Got );
		}
		
		/// <summary>
		/// A listener that throws is logged, and the other members still receive.
		/// </summary>
		[Fact]
		public void FailingListenerIsLoggedAndOthersStillReceive()
		{
			var sender = Communicator.RegisterUser( "T5.Teller", null );
			var failing = Communicator.RegisterUser( "T5.Failing", new Recorder { Throws = true } );
			var after = new Recorder();
			Communicator.ListenToChannel( failing, "T5.Rumours" );
			Communicator.ListenToChannel( Communicator.RegisterUser( "T5.After", null ), "T5.Rumours", after );
			
			var log = Host.Errors( () => Communicator.FindChannel( "T5.Rumours" ).Broadcast( sender, "Rumour" ) );
			Assert.Contains( "the listener failed", log );
			Assert.Single( after.Got );
		}
		
		/// <summary>
		/// A message sent directly reaches a member and is refused for a user outside the channel.
		/// </summary>
		[Fact]
		public void SendMessageIsRefusedOutsideTheChannel()
		{
			var listener = new Recorder();
			var user = Communicator.RegisterUser( "T6.User", listener );
			var sender = Communicator.RegisterUser( "T6.Sender", null );
			var inside = Communicator.FindOrCreateChannel( "T6.Inside" );
			var outside = Communicator.FindOrCreateChannel( "T6.Outside" );
			Communicator.ListenToChannel( user, inside );
			
			Assert.True( user.SendMessage( inside, sender, 9, "x" ) );
			Assert.True( user.SendMessage( inside, sender, "Note", "y" ) );
			Assert.False( user.SendMessage( outside, sender, "Note", "z" ) );
			Assert.Equal( new[] { "T6.Inside T6.Sender 9 x", "T6.Inside T6.Sender Note y" }, listener.Got );
		}
		
		/// <summary>
		/// The package version, and the dll version that the assembly carries.
		/// </summary>
		[Fact]
		public void VersionsAreCarried()
		{
			Assert.Equal( new Version( CalmCentralVersion.VersionString ), CalmCentralVersion.Version );
			var dllVersion = (string)typeof(CalmCentralVersion).GetField( "DllVersionString", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic ).GetValue( null );
			Assert.Equal( dllVersion, typeof(CalmCentralVersion).Assembly.GetName().Version.ToString( 3 ) );
		}
	}
}
