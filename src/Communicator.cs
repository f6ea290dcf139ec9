namespace CalmCentral
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using CalmCentral.Callbacks;
	using UnityEngine;
	
	public static class Communicator
	{
		/// <summary>
		/// Guards against running initialization twice, from both the runtime hook and the editor.
		/// </summary>
		private static bool initialized = false;
		private static List<ComUser> users = new List<ComUser>();
		/// <summary>
		/// Keys are lowercased names, giving case-insensitive uniqueness; the user keeps its
		/// original casing.
		/// </summary>
		private static Dictionary<string, ComUser> userMap = new Dictionary<string, ComUser>();
		/// <summary>
		/// Freed IDs are reused first-in-first-out, so an ID is only unique among users registered
		/// at the same time.
		/// </summary>
		private static Queue<int> emptyUserSlots = new Queue<int>();

		private static List<ComChannel> channels = new List<ComChannel>();
		private static Dictionary<string, ComChannel> channelMap = new Dictionary<string, ComChannel>();
		

		/// <summary>
		/// Registers a new user with the specified <c>name</c>.
		/// The <c>listener</c> is not required. If it is set to <c>null</c>,
		/// then you need to start listening to channels manually to extract data from them.
		/// <br />
		/// Returns a <see cref="ComUser"/> that can be used to identify your program on the network.
		/// <para>
		/// If the user name has already been taken, then null is returned to show failure.
		/// </para>
		/// </summary>
		public static ComUser RegisterUser( string name, IComChannelListener listener )
		{
			if ( name == null )
				throw new ArgumentNullException( "name" );

			// Lowercasing here and in unregister must match, or removal would leave a stale map
			// entry.
			var uname = name.ToLower();
			// Locks are always taken as users, then userMap, then channels, then emptyUserSlots.
			lock ( users )
			{
				lock ( userMap )
				{
					if ( userMap.ContainsKey( uname ) )
					{
						// User with that name was already present
						return null;
					}
					
					// Example: with users [A, null, C], slot 1 is queued and a new user gets ID 1
					// instead of 3.
					int newid = FindEmptyUserSlot();
					if ( newid == -1 )
					{
						// We need to append the user to the end of the list,
						// since there are no empty slots
						newid = users.Count;
					}
					
					// Add the user
					var user = new ComUser( newid, name, listener );
					userMap.Add( uname, user );
					
					// A reused slot holds null and is overwritten; otherwise the new ID equals
					// Count and the user is appended.
					if ( newid < users.Count )
					{
						// We're replacing a null value!
						users[newid] = user;
					}
					else
					{
						users.Add( user );
					}
					
					return user;
				}
			}
		}
		
		/// <summary>
		/// Unregisters the specified user and all the listening channels he might have.
		/// </summary>
		public static bool UnregisterUser( ComUser user )
		{
			if ( user == null )
				throw new ArgumentNullException( "user" );

			int uid = user.ID;
			lock ( users )
			{
				// The ID range and identity check make a second unregister of the same user return
				// false, even once a new user holds the reused ID.
				if ( uid >= 0 && uid < users.Count && users[uid] == user )
				{
					// Remove the user visually off the list
					var uname = users[uid].Name.ToLower();
					// The slot is set to null rather than removed, so other users' IDs keep
					// indexing the list.
					users[uid] = null;
					
					// Remove the user from the mapping
					lock ( userMap )
					{
						userMap.Remove( uname );
					}
					
					// Unlink the user from any channels he might be listening on
					lock ( channels )
					{
						for ( int i = 0; i < channels.Count; ++i )
						{
							// Only channel membership is cleared here; the user's own channel
							// listeners are left as they are.
							channels[i].RemoveUser( user );
						}
					}

					// Queue the empty spot for usage by other users
					lock ( emptyUserSlots )
					{
						// Queued only after cleanup, so a reused ID never points at a half-removed
						// user.
						emptyUserSlots.Enqueue( uid );
					}

					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Finds a user attached to the specified <c>name</c>, if it exists.
		/// <para>
		/// Returns null if no user is found with that name.
		/// </para>
		/// </summary>
		public static ComUser FindUserByName( string name )
		{
			if ( name == null )
				throw new ArgumentNullException( "name" );

			var uname = name.ToLower();
			lock ( userMap )
			{
				ComUser user;
				if ( userMap.TryGetValue( uname, out user ) )
					return user;
			}
			return null;
		}
		
		
		/// <summary>
		/// Gets all channels.
		/// </summary>
		public static ComChannel[] GetAllChannels()
		{
			// A copy of the channel list at the moment of the call, taken under the lock that
			// guards its changes.
			lock ( channels )
			{
				return channels.ToArray();
			}
		}
		
		/// <summary>
		/// Finds a channel, if it exists.
		/// <para>
		/// Null is returned if it does not exist.
		/// </para>
		/// </summary>
		public static ComChannel FindChannel( string channelName )
		{
			if ( channelName == null )
				throw new ArgumentNullException( "channelName" );
			
			var cname = channelName.ToLower();
			lock ( channelMap )
			{
				ComChannel channel;
				if ( channelMap.TryGetValue( cname, out channel ) )
					return channel;
			}
			return null;
		}

		/// <summary>
		/// Finds a channel. If it does not exist, it is created first.
		/// </summary>
		public static ComChannel FindOrCreateChannel( string channelName )
		{
			if ( channelName == null )
				throw new ArgumentNullException( "channelName" );
			
			var cname = channelName.ToLower();
			// The lookup and the insert happen under one lock, so two callers cannot create the
			// same channel twice.
			lock ( channelMap )
			{
				ComChannel channel;
				if ( channelMap.TryGetValue( cname, out channel ) )
					return channel;
				
				
				lock ( channels )
				{
					// The channel keeps the caller's casing for display, while the map key is
					// lowercase.
					channel = new ComChannel( channelName );
					channels.Add( channel );
					channelMap.Add( cname, channel );
					return channel;
				}
			}
		}

		/// <summary>
		/// Starts the listening on the speicifed <c>channelName</c> with the specified <c>user</c>, without a listener.
		/// <para>
		/// Start listening on a channel before you send messages on it, since the sender cannot be a member of the channel.
		/// </para>
		/// <para>
		/// Returns true if already registered.
		/// </para>
		/// <para>
		/// If the channel is not found, it is created first.
		/// </para>
		/// </summary>
		public static bool ListenToChannel( ComUser user, string channelName )
		{
			return ListenToChannel( user, channelName, null );
		}

		/// <summary>
		/// Starts the listening on the speicifed <c>channelName</c> with the specified <c>user</c>, with an optional listener.
		/// <para>
		/// Start listening on a channel before you send messages on it, since the sender cannot be a member of the channel.
		/// </para>
		/// <para>
		/// Returns true if already registered.
		/// </para>
		/// <para>
		/// If the channel is not found, it is created first.
		/// </para>
		/// </summary>
		public static bool ListenToChannel( ComUser user, string channelName, IComChannelListener listener )
		{
			if ( user == null )
				throw new ArgumentNullException( "user" );
			
			if ( channelName == null )
				throw new ArgumentNullException( "channelName" );
			
			var channel = FindOrCreateChannel( channelName );
			return ListenToChannel( user, channel, listener );
		}

		/// <summary>
		/// Starts the listening on the speicifed <c>channelName</c> with the specified <c>user</c>, without a listener.
		/// <para>
		/// Start listening on a channel before you send messages on it, since the sender cannot be a member of the channel.
		/// </para>
		/// <para>
		/// Returns true if a state was changed.
		/// </para>
		/// </summary>
		public static bool ListenToChannel( ComUser user, ComChannel channel )
		{
			return ListenToChannel( user, channel, null );
		}
		
		/// <summary>
		/// Starts the listening on the speicifed <c>channelName</c> with the specified <c>user</c>, with an optional listener.
		/// <para>
		/// Start listening on a channel before you send messages on it, since the sender cannot be a member of the channel.
		/// </para>
		/// <para>
		/// Returns true if a state was changed.
		/// </para>
		/// </summary>
		public static bool ListenToChannel( ComUser user, ComChannel channel, IComChannelListener listener )
		{
			if ( user == null )
				throw new ArgumentNullException( "user" );
			
			if ( channel == null )
				throw new ArgumentNullException( "channel" );
			
			// The channel decides whether anything changed; the user side is updated only when it
			// did.
			bool result = channel.AddUser( user );
			if ( result )
			{
				// Adding a channel that is already present keeps the first listener, so a later
				// listener is ignored.
				user.AddChannel( channel, listener );
			}
			return result;
		}
		
		/// <summary>
		/// Stops the listening on the specified <c>channelName</c> with the specified <c>user</c>.
		/// <para>
		/// After calling this method, you can no longer send messages to the channel.
		/// </para>
		/// <para>
		/// Returns true if a state was changed.
		/// </para>
		/// </summary>
		public static bool UnlistenToChannel( ComUser user, string channelName )
		{
			if ( user == null )
				throw new ArgumentNullException( "user" );
			
			if ( channelName == null )
				throw new ArgumentNullException( "channelName" );
			
			var channel = FindChannel( channelName );
			// An unknown channel name returns false instead of creating the channel.
			return ( channel != null && UnlistenToChannel( user, channel ) );
		}
		
		/// <summary>
		/// Stops the listening on the specified <c>channelName</c> with the specified <c>user</c>.
		/// <para>
		/// After calling this method, you can no longer send messages to the channel.
		/// </para>
		/// <para>
		/// Returns true if a state was changed.
		/// </para>
		/// </summary>
		public static bool UnlistenToChannel( ComUser user, ComChannel channel )
		{
			if ( user == null )
				throw new ArgumentNullException( "user" );
			
			if ( channel == null )
				throw new ArgumentNullException( "channel" );
			
			bool result = channel.RemoveUser( user );
			if ( result )
			{
				// Dropping the channel also drops its reflection receivers.
				user.RemoveChannel( channel );
			}
			return result;
		}

		/// <summary>
		/// Finds the empty user slot.
		/// </summary>
		private static int FindEmptyUserSlot()
		{
			lock ( emptyUserSlots )
			{
				if ( emptyUserSlots.Count > 0 )
				{
					// Returns the oldest freed ID; -1 means the caller appends a new slot.
					return emptyUserSlots.Dequeue();
				}
			}
			return -1;
		}

		/// <summary>
		/// Initializes the various <see cref="CommunicationInitializerAttribute"/> types.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		private static void InitializeCommunicators()
		{
			// Repeated calls are no-ops.
			if ( initialized )
				return;
			
			// Set before the work starts, so a reentrant call during a static constructor returns
			// at once.
			initialized = true;

			// Initialize all types with the initializer attribute
			var initializers = ReflectionHelper.GetClasses<CommunicationInitializerAttribute>( true );
			for ( int i = 0; i < initializers.Length; ++i )
			{
				try
				{
					// Runs each static constructor at most once; a failing type is logged and the
					// rest still run.
					RuntimeHelpers.RunClassConstructor( initializers[i].TypeHandle );
				}
				catch ( Exception ex )
				{
					Debug.LogErrorFormat( "Unable to initialize type with CalmCentral: {0}", initializers[i].FullName );
					Debug.LogException( ex );
				}
			}


			// Create all users decorated with the user modifier
			var centralUsers = ReflectionHelper.GetClasses<CentralUserAttribute>( true );
			for ( int i = 0; i < centralUsers.Length; ++i )
			{
				var type = centralUsers[i];
				
				// Attributes are matched by type name, so an attribute of that name from any
				// namespace is accepted.
				var attributeObj = ReflectionHelper.GetAttributeWithName( type.GetCustomAttributes( false ), typeof(CentralUserAttribute).Name, false );
				string userName;
				if ( attributeObj != null && ReflectionHelper.TryGetPropertyValue<string>( attributeObj, "UserName", out userName ) )
				{
					// These users have no default listener; only their reflected receiver methods
					// handle messages.
					var user = RegisterUser( userName, null );
					if ( user != null )
					{
						// The user was successfully registered
						user.InitializeReflectionReceivers( type );
					}
					else
					{
						// A duplicate name skips the receivers of the second type entirely.
						Debug.LogErrorFormat( "Unable to register user [{0}] since it was already registered.\nRegistration from type: {1}", userName, type.FullName );
					}
				}
			}
		}
		
		internal static void InitializeFromEditor()
		{
			InitializeCommunicators();
		}
	}
}
