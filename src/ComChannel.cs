namespace CalmCentral
{
	using System;
	using System.Collections.Generic;
	
	/// <summary>
	/// A message channel describes a collection of users that want to listen in on communication between other members of the
	/// channel. It does not, however, describe the content of those messages.
	/// </summary>
	public sealed class ComChannel
	{
		private readonly string name;
		/// <summary>
		/// Only holds registered users; a user is added once, since AddUser rejects duplicates.
		/// </summary>
		private List<ComUser> users = new List<ComUser>();
		
		
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return this.name; }
		}
		
		/// <summary>
		/// Gets the users.
		/// </summary>
		/// <value>The users.</value>
		public ComUser[] Users
		{
			// Returns a copy, so callers can iterate while users join or leave.
			get { return this.users.ToArray(); }
		}
		
		
		/// <summary>
		/// Only the Communicator creates channels, keeping the lowercase name map in sync with this
		/// list.
		/// </summary>
		internal ComChannel( string name )
		{
			this.name = name;
		}
		
		/// <summary>
		/// Adds a <c>user</c>, returns false if failed. <br />
		/// This will fail if we are already in the channel.
		/// </summary>
		internal bool AddUser( ComUser user )
		{
			// Keeps membership unique so a user receives each broadcast at most once.
			if ( !this.users.Contains( user ) )
			{
				this.users.Add( user );
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Removes a <c>user</c>, returns false if failed. <br />
		/// This will fail if we are already not a member of the channel.
		/// </summary>
		internal bool RemoveUser( ComUser user )
		{
			// False when the user was not a member, which callers use as "no state changed".
			return this.users.Remove( user );
		}
		
		/// <summary>
		/// Broadcast a message to the entire channel.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="messageID"></param>
		/// <param name="args"></param>
		public void Broadcast( ComUser sender, int messageID, params object[] args )
		{
			if ( sender == null )
				throw new ArgumentNullException( "sender" );
			
			// Delivery happens inside the lock, so a receiver that joins or leaves this channel
			// re-enters the same lock on the same thread.
			lock ( users )
			{
				// A copy, so a member that leaves while handling the message does not make the next
				// one miss it; a member that has left by its turn is passed over.
				var members = this.Users;
				for ( int i = 0; i < members.Length; i++ )
				{
					// Reference comparison skips the sender; every other member gets the message
					// even without a matching receiver.
					if ( members[i] != sender && this.users.Contains( members[i] ) )
						members[i].SendMessageNoCheck( this, sender, messageID, args );
				}
			}
		}

		/// <summary>
		/// Broadcast a message to the entire channel.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="messageName"></param>
		/// <param name="args"></param>
		public void Broadcast( ComUser sender, string messageName, params object[] args )
		{
			if ( sender == null )
				throw new ArgumentNullException( "sender" );

			if ( messageName == null )
				throw new ArgumentNullException( "messageName" );
			
			lock ( users )
			{
				var members = this.Users;
				for ( int i = 0; i < members.Length; i++ )
				{
					// Each member resolves the name through its own receivers first, then its
					// default listener.
					if ( members[i] != sender && this.users.Contains( members[i] ) )
						members[i].SendMessageNoCheck( this, sender, messageName, args );
				}
			}
		}
		

		public override string ToString()
		{
			return this.name;
		}
	}
}
