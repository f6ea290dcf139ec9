namespace CalmCentral
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using CalmCentral.Callbacks;
	using UnityEngine;
	
	public sealed class ComUser
	{
		private static readonly object[] EmptyArguments = new object[0];
		
		private readonly int id;
		private readonly string name;
		private readonly IComChannelListener listener;
		private readonly Dictionary<ComChannel, ChannelListener> channelListeners = new Dictionary<ComChannel, ChannelListener>();

		public int ID
		{
			get { return this.id; }
		}

		public string Name
		{
			get { return this.name; }
		}
		

		internal ComUser( int id, string name, IComChannelListener listener )
		{
			this.id = id;
			this.name = name;
			this.listener = listener;
		}
		
		private void AddReceiverMethod( MethodInfo method )
		{
			// Only allow automatic receivers
			var attributeObj = ReflectionHelper.GetAttributeWithName( method.GetCustomAttributes( false ), typeof(CentralMessageAttribute).Name, true );
			if ( attributeObj != null )
			{
				string channelName;
				if ( ReflectionHelper.TryGetPropertyValue<string>( attributeObj, "ChannelName", out channelName ) )
				{
					var channel = Communicator.FindOrCreateChannel( channelName );
					Communicator.ListenToChannel( this, channel );
					
					ChannelListener channelListener;
					if ( this.channelListeners.TryGetValue( channel, out channelListener ) )
					{
						channelListener.AddReceiverMethod( method );
					}
				}
				else
				{
					Debug.LogErrorFormat( "Unable to find the {0} property on the attribute: {1}", "ChannelName", attributeObj.GetType().FullName );
				}
			}
		}
		
		private void AddReceiverMethods( MethodInfo[] methods )
		{
			for ( int i = 0; i < methods.Length; ++i )
			{
				AddReceiverMethod( methods[i] );
			}
		}
		
		internal void AddChannel( ComChannel channel, IComChannelListener listener )
		{
			lock ( this.channelListeners )
			{
				if ( !this.channelListeners.ContainsKey( channel ) )
				{
					this.channelListeners.Add( channel, new ChannelListener( channel, listener ) );
				}
			}
		}
		
		internal void RemoveChannel( ComChannel channel )
		{
			lock ( this.channelListeners )
			{
				this.channelListeners.Remove( channel );
			}
		}
		
		/// <summary>
		/// Initializes the reflection receivers, where type is any typed object containing the receiver methods.
		/// </summary>
		/// <param name="type">Type.</param>
		internal void InitializeReflectionReceivers( Type type )
		{
			// Get the message receiver methods
			var optimizedReceivers = ReflectionHelper.GetMethods<CentralOptimizedMessageAttribute>( type );
			var anyOptimizedReceivers = ReflectionHelper.GetMethods<CentralAnyOptimizedMessageAttribute>( type );
			var namedReceivers = ReflectionHelper.GetMethods<CentralNamedMessageAttribute>( type );
			var anyNamedReceivers = ReflectionHelper.GetMethods<CentralAnyNamedMessageAttribute>( type );
			
#if UNITY_IOS
			const bool ALLOW_OPTIMIZED_METHODS = false;
#else
			const bool ALLOW_OPTIMIZED_METHODS = true;
#endif

			// Verify the signatures of all methods
			optimizedReceivers = ReflectionHelper.FilterMethodsByRequirements( optimizedReceivers, ALLOW_OPTIMIZED_METHODS, true,
			                                                                   typeof(void),
			                                                                   typeof(string) );
			anyOptimizedReceivers = ReflectionHelper.FilterMethodsByRequirements( anyOptimizedReceivers, false, true,
			                                                                      typeof(void),
			                                                                      typeof(string), typeof(int), typeof(object[]) );
			namedReceivers = ReflectionHelper.FilterMethodsByRequirements( namedReceivers, ALLOW_OPTIMIZED_METHODS, true,
			                                                               typeof(void),
			                                                               typeof(string) );
			anyNamedReceivers = ReflectionHelper.FilterMethodsByRequirements( anyNamedReceivers, false, true,
			                                                                  typeof(void),
			                                                                  typeof(string), typeof(string), typeof(object[]) );
			
			// Add methods to the listeners
			AddReceiverMethods( optimizedReceivers );
			AddReceiverMethods( anyOptimizedReceivers );
			AddReceiverMethods( namedReceivers );
			AddReceiverMethods( anyNamedReceivers );
		}
		
		/// <summary>
		/// Sends the specified message.
		/// Does not check if each parameter is valid!
		/// </summary>
		internal bool SendMessageNoCheck( ComChannel channel, ComUser sender, int messageID, object[] args )
		{
			if ( args == null )
				args = EmptyArguments;
			
			lock ( this.channelListeners )
			{
				// Send to channel-specific listeners first
				ChannelListener channelListener;
				if ( this.channelListeners.TryGetValue( channel, out channelListener ) )
				{
					if ( channelListener.OnMessageReceived( sender, messageID, args ) )
						return true;
				}
			}
			
			if ( this.listener != null )
			{
				// Send to the default listener
				try
				{
					this.listener.OnComMessageReceived( channel, sender, messageID, args );
				}
				catch ( Exception ex )
				{
					Debug.LogException( ex );
				}
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Sends the specified message.
		/// Does not check if each parameter is valid!
		/// </summary>
		internal bool SendMessageNoCheck( ComChannel channel, ComUser sender, string messageName, object[] args )
		{
			if ( args == null )
				args = EmptyArguments;
			
			lock ( this.channelListeners )
			{
				// Send to channel-specific listeners first
				ChannelListener channelListener;
				if ( this.channelListeners.TryGetValue( channel, out channelListener ) )
				{
					if ( channelListener.OnMessageReceived( sender, messageName, args ) )
						return true;
				}
			}
			
			if ( this.listener != null )
			{
				// Send to the default listener
				try
				{
					this.listener.OnComMessageReceived( channel, sender, messageName, args );
				}
				catch ( Exception ex )
				{
					Debug.LogException( ex );
				}
				return true;
			}
			
			return false;
		}

		public bool IsMemberOfChannel( ComChannel channel )
		{
			lock ( this.channelListeners )
			{
				return this.channelListeners.ContainsKey( channel );
			}
		}
		
		public bool SendMessage( ComChannel channel, ComUser sender, int messageID, params object[] args )
		{
			if ( channel == null )
				throw new ArgumentNullException( "channel" );
			
			if ( sender == null )
				throw new ArgumentNullException( "sender" );
			
			if ( !IsMemberOfChannel( channel ) )
				return false;
			return SendMessageNoCheck( channel, sender, messageID, args );
		}
		
		public bool SendMessage( ComChannel channel, ComUser sender, string messageName, params object[] args )
		{
			if ( channel == null )
				throw new ArgumentNullException( "channel" );
			
			if ( sender == null )
				throw new ArgumentNullException( "sender" );

			if ( messageName == null )
				throw new ArgumentNullException( "messageName" );
			
			if ( !IsMemberOfChannel( channel ) )
				return false;
			return SendMessageNoCheck( channel, sender, messageName, args );
		}
		

		public override string ToString()
		{
			return this.name;
		}
		
		/// <summary>
		/// The channel listener.
		/// </summary>
		private class ChannelListener
		{
			private readonly ComChannel channel;
			private readonly IComChannelListener listener;

			Dictionary<int, ReflectionMessageReceiver> optimizedReceivers = new Dictionary<int, ReflectionMessageReceiver>();
			Dictionary<string, ReflectionMessageReceiver> namedReceivers = new Dictionary<string, ReflectionMessageReceiver>();
			
			List<ReflectionAnyMessageReceiver> anyOptimizedReceivers = new List<ReflectionAnyMessageReceiver>();
			List<ReflectionAnyMessageReceiver> anyNamedReceivers = new List<ReflectionAnyMessageReceiver>();


			public ChannelListener( ComChannel channel, IComChannelListener listener )
			{
				this.channel = channel;
				this.listener = listener;
			}
			
			internal void AddReceiverMethod( MethodInfo methodInfo )
			{
				var objs = methodInfo.GetCustomAttributes( false );
				var optimizedObj = ReflectionHelper.GetAttributeWithName( objs, typeof(CentralOptimizedMessageAttribute).Name, false );
				var anyOptimizedObj = ReflectionHelper.GetAttributeWithName( objs, typeof(CentralAnyOptimizedMessageAttribute).Name, false );
				var namedObj = ReflectionHelper.GetAttributeWithName( objs, typeof(CentralNamedMessageAttribute).Name, false );
				var anyNamedObj = ReflectionHelper.GetAttributeWithName( objs, typeof(CentralAnyNamedMessageAttribute).Name, false );

				if ( optimizedObj != null )
				{
					int messageId;
					if ( ReflectionHelper.TryGetPropertyValue<int>( optimizedObj, "MessageID", out messageId ) )
					{
						this.optimizedReceivers.Add( messageId, new ReflectionMessageReceiver( methodInfo ) );
					}
					else
					{
						Debug.LogErrorFormat( "Could not find the {0} property on attribute: {1}", "MessageID", optimizedObj.GetType().FullName );
					}
				}
				else if ( anyOptimizedObj != null )
				{
					this.anyOptimizedReceivers.Add( new ReflectionAnyMessageReceiver( methodInfo ) );
				}
				else if ( namedObj != null )
				{
					string messageName;
					if ( ReflectionHelper.TryGetPropertyValue<string>( namedObj, "MessageName", out messageName ) )
					{
						this.namedReceivers.Add( messageName, new ReflectionMessageReceiver( methodInfo ) );
					}
					else
					{
						Debug.LogErrorFormat( "Could not find the {0} property on attribute: {1}", "MessageName", namedObj.GetType().FullName );
					}
				}
				else if ( anyNamedObj != null )
				{
					this.anyNamedReceivers.Add( new ReflectionAnyMessageReceiver( methodInfo ) );
				}
				else
				{
					Debug.LogErrorFormat( "The method [{0}] on type [{1}] did not have any recognized CalmCentral message attributes.",
					                      methodInfo.Name, methodInfo.DeclaringType.FullName );
				}
			}

			internal bool OnMessageReceived( ComUser sender, int messageID, object[] args )
			{
				// Make sure to call all "any" (wildcard) listeners first, since they should get a chance
				// to inspect the data (for example, logging).
				var count = this.anyOptimizedReceivers.Count;
				for ( int i = 0; i < count; ++i )
				{
					this.anyOptimizedReceivers[i].OnMessageReceived( sender, messageID, args );
				}
				
				ReflectionMessageReceiver receiver;
				if ( this.optimizedReceivers.TryGetValue( messageID, out receiver ) )
				{
					receiver.OnMessageReceived( sender, messageID, args );
					return true;
				}
				
				// If no receiver was found, then see if the listener wants to process the method instead
				if ( this.listener != null )
				{
					try
					{
						this.listener.OnComMessageReceived( this.channel, sender, messageID, args );
					}
					catch ( Exception ex )
					{
						Debug.LogException( ex );
					}
					return true;
				}
				
				return false;
			}
			
			internal bool OnMessageReceived( ComUser sender, string messageName, object[] args )
			{
				// Make sure to call all "any" (wildcard) listeners first, since they should get a chance
				// to inspect the data (for example, logging).
				var count = this.anyNamedReceivers.Count;
				for ( int i = 0; i < count; ++i )
				{
					this.anyNamedReceivers[i].OnMessageReceived( sender, messageName, args );
				}
				
				ReflectionMessageReceiver receiver;
				if ( this.namedReceivers.TryGetValue( messageName, out receiver ) )
				{
					receiver.OnMessageReceived( sender, messageName, args );
					return true;
				}
				
				// If no receiver was found, then see if the listener wants to process the method instead
				if ( this.listener != null )
				{
					try
					{
						this.listener.OnComMessageReceived( this.channel, sender, messageName, args );
					}
					catch ( Exception ex )
					{
						Debug.LogException( ex );
					}
					return true;
				}
				
				return false;
			}
		}
	}
}
