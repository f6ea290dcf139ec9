namespace CalmCentral.Callbacks
{
	using System;
	
	/// <summary>
	/// Classes carrying this attribute are registered as a user under <see cref="UserName"/> when the communication
	/// system initializes, and their static receiver methods join their channels.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class CentralUserAttribute : Attribute
	{
		/// <summary>
		/// Gets the name the user is registered under.
		/// </summary>
		public string UserName { get; private set; }
		
		/// <summary>
		/// Registers the class as the user <c>userName</c>.
		/// </summary>
		public CentralUserAttribute( string userName )
		{
			this.UserName = userName;
		}
	}
	
	/// <summary>
	/// The base of the attributes that mark a static method of a <see cref="CentralUserAttribute"/> class as a receiver
	/// of messages on a channel.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public abstract class CentralMessageAttribute : Attribute
	{
		/// <summary>
		/// Gets the name of the channel the receiver listens to.
		/// </summary>
		public string ChannelName { get; private set; }
		
		/// <summary>
		/// Listens to the channel <c>channelName</c>.
		/// </summary>
		protected CentralMessageAttribute( string channelName )
		{
			this.ChannelName = channelName;
		}
	}
	
	/// <summary>
	/// Receives the messages with one message ID: <c>static void Method( string sender, ... )</c>.
	/// </summary>
	public class CentralOptimizedMessageAttribute : CentralMessageAttribute
	{
		/// <summary>
		/// Gets the message ID that is received.
		/// </summary>
		public int MessageID { get; private set; }
		
		/// <summary>
		/// Receives the message <c>messageID</c> on the channel <c>channelName</c>.
		/// </summary>
		public CentralOptimizedMessageAttribute( string channelName, int messageID ) : base( channelName )
		{
			this.MessageID = messageID;
		}
	}
	
	/// <summary>
	/// Receives the messages with one message name: <c>static void Method( string sender, ... )</c>.
	/// </summary>
	public class CentralNamedMessageAttribute : CentralMessageAttribute
	{
		/// <summary>
		/// Gets the message name that is received.
		/// </summary>
		public string MessageName { get; private set; }
		
		/// <summary>
		/// Receives the message <c>messageName</c> on the channel <c>channelName</c>.
		/// </summary>
		public CentralNamedMessageAttribute( string channelName, string messageName ) : base( channelName )
		{
			this.MessageName = messageName;
		}
	}
	
	/// <summary>
	/// Receives every message sent by ID on a channel, before its own receiver:
	/// <c>static void Method( string sender, int messageID, object[] args )</c>.
	/// </summary>
	public class CentralAnyOptimizedMessageAttribute : CentralMessageAttribute
	{
		/// <summary>
		/// Receives every message by ID on the channel <c>channelName</c>.
		/// </summary>
		public CentralAnyOptimizedMessageAttribute( string channelName ) : base( channelName )
		{
		}
	}
	
	/// <summary>
	/// Receives every message sent by name on a channel, before its own receiver:
	/// <c>static void Method( string sender, string messageName, object[] args )</c>.
	/// </summary>
	public class CentralAnyNamedMessageAttribute : CentralMessageAttribute
	{
		/// <summary>
		/// Receives every message by name on the channel <c>channelName</c>.
		/// </summary>
		public CentralAnyNamedMessageAttribute( string channelName ) : base( channelName )
		{
		}
	}
}
