namespace CalmCentral
{
	using System;
	using UnityEngine;
	
	/// <summary>
	/// The <see cref="ComBehaviour"/> is a custom behaviour that implements the <see cref="IComChannelListener"/> interface and
	/// handles registration/unregistration automatically when <c>OnEnable</c> and <c>OnDisable</c> is called.
	/// <para>
	/// Simply inherit from this class and specify the set of channels to listen to and you're good to go! If you need special
	/// initialization in <see cref="MonoBehaviour"/>'s <c>OnEnable</c>, then make sure to call the base class (the same applies
	/// to <c>OnDisable</c> as well).
	/// </para>
	/// </summary>
	public abstract class ComBehaviour : MonoBehaviour, IComChannelListener
	{
		/// <summary>
		/// Null while disabled or when registration failed; every broadcast and listen call checks
		/// it before use.
		/// </summary>
		private ComUser user;


		/// <summary>
		/// Gets an array with the channel names to listen to.
		/// <para>
		/// If <c>null</c>, then no channel is listened to.
		/// </para>
		/// </summary>
		/// <value>The listen channels.</value>
		protected abstract string[] ListenChannels { get; }
		
		/// <summary>
		/// Called when a comunication message has been received from a user.
		/// </summary>
		/// <param name="channel">Channel.</param>
		/// <param name="sender">Sender.</param>
		/// <param name="messageID">The message ID.</param>
		/// <param name="args">The argument array.</param>
		public abstract void OnComMessageReceived( ComChannel channel, ComUser sender, int messageID, object[] args );

		/// <summary>
		/// Called when a comunication message has been received from a user.
		/// </summary>
		/// <param name="channel">Channel.</param>
		/// <param name="sender">Sender.</param>
		/// <param name="messageName">The message name.</param>
		/// <param name="args">The argument array.</param>
		public abstract void OnComMessageReceived( ComChannel channel, ComUser sender, string messageName, object[] args );
		

		/// <summary>
		/// Gets the name to register as.
		/// <para>
		/// This name must be unique in the CalmCentral system, so we do not allow users to set it.
		/// Please note that the name is case insensitive, so a name you cannot use is also in use for
		/// another name only differing by case.
		/// </para>
		/// </summary>
		/// <value>The name.</value>
		protected virtual string ComName
		{
			// Defaults to the full type name, so two enabled instances of the same type collide
			// and only the first registers.
			get { return GetType().FullName; }
		}
		

		/// <summary>
		/// MonoBehaviour's OnEnable called when the script is enabled.
		/// </summary>
		protected void OnEnable()
		{
			// Automatically change the comname to default to the behaviour's name.
			this.user = Communicator.RegisterUser( ComName, this );
			
			// Registration returns null when the name is already taken, case-insensitively, so
			// channels are only joined on success.
			if ( this.user != null )
			{
				// Listen to any channels specified.
				string[] channels = ListenChannels;
				// A null channel list means the behaviour listens to nothing and relies on
				// broadcasting only.
				if ( channels != null )
				{
					for ( int i = 0; i < channels.Length; ++i )
					{
						// The behaviour itself is registered as the user's default listener, so
						// joined channels need no channel-specific listener.
						ListenToChannel( channels[i] );
					}
				}
			}
			else
			{
				// The behaviour stays enabled but unregistered; later broadcasts log an error and
				// are dropped.
				Debug.LogError( "Unable to register us as a user in the CalmCentral communication system.", this );
			}
		}
		
		/// <summary>
		/// MonoBehaviour's OnDisable called when the script is disabled (or deactivated), and when it is destroyed.
		/// </summary>
		protected void OnDisable()
		{
			// Also runs on destroy, so a component disabled before OnEnable registered it has
			// nothing to release.
			if ( this.user != null )
			{
				// Unregistering also removes the user from every channel and frees its ID slot for
				// reuse.
				if ( !Communicator.UnregisterUser( this.user ) )
				{
					// This should absolutely not happen.. but just in case.
					Debug.LogError( "Unable to unregister us as a user from the CalmCentral communication system.", this );
				}
				// Cleared so a later OnEnable registers afresh and broadcasts in between are
				// refused.
				this.user = null;
			}
		}

		/// <summary>
		/// Registers the listens as a listener on <c>channelName</c>, if it has not already been registered.
		/// <para>
		/// If the channel does not already exist, it is created.
		/// </para>
		/// </summary>
		/// <param name="channelName">The name of the channel to listen to.</param>
		/// <returns><c>true</c> if we started to listen to the channel successfully, or false if we had already been listening (and no state has changed).</returns>
		protected bool ListenToChannel( string channelName )
		{
			// Null is rejected here rather than returning false, so a bad name is not confused
			// with "already listening".
			if ( channelName == null )
				throw new ArgumentNullException( "channelName" );
			
			// Returns false without throwing while unregistered, matching the "no state changed"
			// result.
			return ( this.user != null && Communicator.ListenToChannel( this.user, channelName ) );
		}
		
		/// <summary>
		/// Registers the listens as a listener on <c>channel</c>, if it has not already been registered.
		/// </summary>
		/// <param name="channel">The channel to listen to. This can not be <c>null</c>.</param>
		/// <returns><c>true</c> if we started to listen to the channel successfully, or false if we had already been listening (and no state has changed).</returns>
		protected bool ListenToChannel( ComChannel channel )
		{
			if ( channel == null )
				throw new ArgumentNullException( "channel" );
			
			return ( this.user != null && Communicator.ListenToChannel( this.user, channel ) );
		}
		
		/// <summary>
		/// Unlistens the us as a receiver on <c>channelName</c>, if it has not already been unlinstened.
		/// <para>
		/// If the channel does not exist, false is returned.
		/// </para>
		/// </summary>
		/// <returns><c>true</c>, if we stopped listening from the channel successfully, or false if we had already stopped listening (and no state has changed).</returns>
		/// <param name="channelName">The channel name to unlisten from.</param>
		protected bool UnlistenToChannel( string channelName )
		{
			if ( channelName == null )
				throw new ArgumentNullException( "channelName" );
			
			return ( this.user != null && Communicator.UnlistenToChannel( this.user, channelName ) );
		}
		
		/// <summary>
		/// Unlistens the us as a receiver on <c>channel</c>, if it has not already been unlinstened.
		/// </summary>
		/// <returns><c>true</c>, if we stopped listening from the channel successfully, or false if we had already stopped listening (and no state has changed).</returns>
		/// <param name="channel">The channel to unlisten from. This can not be <c>null</c>.</param>
		protected bool UnlistenToChannel( ComChannel channel )
		{
			if ( channel == null )
				throw new ArgumentNullException( "channel" );
			
			return ( this.user != null && Communicator.UnlistenToChannel( this.user, channel ) );
		}
		
		
		/// <summary>
		/// Broadcast the specified message with a message ID as a broadcast to a channel.
		/// <para>
		/// Messages with a message ID are slightly faster to send but are unreadable for humans and as such should be used with caution.
		/// To avoid too many collisions when using this method, you should have an <c>enum</c> declared with all your channels and
		/// always provide message ID's using that enum. 
		/// </para>
		/// <para>
		/// Example:<code>Broadcast("MyChannel", (int)MyMessages.Ping);</code>
		/// </para>
		/// </summary>
		/// <param name="channelName">Channel name.</param>
		/// <param name="messageID">The message ID.</param>
		/// <param name="args">Arguments.</param>
		public void Broadcast( string channelName, int messageID, params object[] args )
		{
			if ( channelName == null )
				throw new ArgumentNullException( "channelName" );
			
			// Broadcasting to an unknown name creates the channel, so a misspelled name silently
			// reaches no one.
			var channel = Communicator.FindOrCreateChannel( channelName );
			// The sender is skipped by the channel, so it never receives its own broadcast.
			Broadcast( channel, messageID, args );
		}
		
		/// <summary>
		/// Broadcast the specified message with a message ID as a broadcast to a channel.
		/// <para>
		/// Messages with a message ID are slightly faster to send but are unreadable for humans and as such should be used with caution.
		/// To avoid too many collisions when using this method, you should have an <c>enum</c> declared with all your channels and
		/// always provide message ID's using that enum. 
		/// </para>
		/// <para>
		/// Example:<code>Broadcast("MyChannel", (int)MyMessages.Ping);</code>
		/// </para>
		/// </summary>
		/// <param name="channel">The chanel to broadcast to. This must not be <c>null</c>.</param>
		/// <param name="messageID">The message ID.</param>
		/// <param name="args">Arguments.</param>
		public void Broadcast( ComChannel channel, int messageID, params object[] args )
		{
			if ( channel == null )
				throw new ArgumentNullException( "channel" );
			
			// Messages sent while unregistered are dropped with a log entry instead of throwing.
			if ( this.user != null )
				channel.Broadcast( this.user, messageID, args );
			else
				Debug.LogError( "Unable to broadcast a message to the CalmCentral communication system due to not being registered. Message is ignored.", this );
		}

		/// <summary>
		/// Broadcast the specified function invocation broadcast to all users listening on the given channel.
		/// <para>
		/// Messages with names are slightly slower to send than messages with message ID's, but they are easily identifiable
		/// and human readble. You can also use reflection to invoke receiver methods for them.
		/// </para>
		/// </summary>
		/// <param name="channelName">The channel to broadcast on.</param>
		/// <param name="messageName">The message name, used to identify the receiver method.</param>
		/// <param name="args">The argument.</param>
		public void Broadcast( string channelName, string messageName, params object[] args )
		{
			if ( channelName == null )
				throw new ArgumentNullException( "channelName" );
			
			// Channel names are matched case-insensitively, so "Chat" and "chat" reach the same
			// channel.
			var channel = Communicator.FindOrCreateChannel( channelName );
			Broadcast( channel, messageName, args );
		}
		
		/// <summary>
		/// Broadcast the specified function invocation broadcast to all users listening on the given channel.
		/// <para>
		/// Messages with names are slightly slower to send than messages with message ID's, but they are easily identifiable
		/// and human readble. You can also use reflection to invoke receiver methods for them.
		/// </para>
		/// </summary>
		/// <param name="channel">The channel to broadcast on.</param>
		/// <param name="messageName">The message name, used to identify the receiver method.</param>
		/// <param name="args">The argument.</param>
		public void Broadcast( ComChannel channel, string messageName, params object[] args )
		{
			if ( channel == null )
				throw new ArgumentNullException( "channel" );
			
			// The name is checked here before the channel repeats the check, so the error points
			// at this call.
			if ( messageName == null )
				throw new ArgumentNullException( "messageName" );
			
			if ( this.user != null )
				channel.Broadcast( this.user, messageName, args );
			else
				Debug.LogError( "Unable to broadcast a message to the CalmCentral communication system due to not being registered. Message is ignored.", this );
		}
	}
}
