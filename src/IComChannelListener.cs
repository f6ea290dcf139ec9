namespace CalmCentral
{
	using System;
	
	/// <summary>
	/// Receives the messages that reach a user, either as its default listener or as the listener of one channel.
	/// </summary>
	public interface IComChannelListener
	{
		/// <summary>
		/// Called when a message identified by a message ID has been received from a user.
		/// </summary>
		/// <param name="channel">The channel the message was sent on.</param>
		/// <param name="sender">The sender.</param>
		/// <param name="messageID">The message ID.</param>
		/// <param name="args">The argument array.</param>
		void OnComMessageReceived( ComChannel channel, ComUser sender, int messageID, object[] args );
		
		/// <summary>
		/// Called when a named message has been received from a user.
		/// </summary>
		/// <param name="channel">The channel the message was sent on.</param>
		/// <param name="sender">The sender.</param>
		/// <param name="messageName">The message name.</param>
		/// <param name="args">The argument array.</param>
		void OnComMessageReceived( ComChannel channel, ComUser sender, string messageName, object[] args );
	}
}
