namespace CalmCentral
{
	using System;
	using System.Reflection;
	using UnityEngine;
	
	/// <summary>
	/// The base class for all reflection message receivers.
	/// Contains common methods and fields for control of the message receivers.
	/// <para>
	/// To allow us to receive messages, we parse the receiver method at runtime to
	/// register it as a possible message receiver, and that is what these sub classes are about.
	/// </para>
	/// </summary>
	internal abstract class ReflectionMessageReceiverBase
	{
		/// <summary>
		/// Doubles as the lock object, so calls to one receiver method run one at a time.
		/// </summary>
		protected readonly MethodInfo methodInfo;


		internal ReflectionMessageReceiverBase( MethodInfo methodInfo )
		{
			this.methodInfo = methodInfo;
		}
		
		
		/// <summary>
		/// Raised when a message identified by a message ID is received.
		/// </summary>
		internal abstract void OnMessageReceived( ComUser sender, int messageID, object[] args );

		/// <summary>
		/// Raised when a named based message is received.
		/// </summary>
		internal abstract void OnMessageReceived( ComUser sender, string messageName, object[] args );
	}
	
	/// <summary>
	/// Invokes a static receiver method with the sender's name as the first argument, followed by the
	/// message arguments converted to the method's parameter types (missing or <c>null</c> arguments are defaulted).
	/// </summary>
	internal sealed class ReflectionMessageReceiver : ReflectionMessageReceiverBase
	{
		/// <summary>
		/// The array with the types expected by the method receiver.
		/// <para>
		/// Notice: This does not contain the first type (the user name), since it is already known.
		/// </para>
		/// </summary>
		private readonly Type[] parameterTypes;
		
		/// <summary>
		/// The array of arguments that will always be passed to the invoke method.
		/// 
		/// Index 0 is <c>sender</c>.
		/// </summary>
		private readonly object[] methodArguments;
		
		
		/// <summary>
		/// The first parameter is the sender name; a method with no parameters makes the array
		/// length -1 and throws.
		/// </summary>
		internal ReflectionMessageReceiver( MethodInfo methodInfo ) : base( methodInfo )
		{
			var pars = methodInfo.GetParameters();
			this.parameterTypes = new Type[pars.Length-1];
			this.methodArguments = new object[pars.Length];
			
			// The first parameter is the string, which we have as the first method argument, so we can skip the first parameter
			for ( int i = 1; i < pars.Length; ++i )
			{
				this.parameterTypes[i-1] = pars[i].ParameterType;
			}
		}

		private void OnMessageReceived( ComUser sender, object[] args )
		{
			try
			{
				// Extra arguments are dropped; example: 3 args to a (string, int) method uses only
				// the first.
				int argsCount = Math.Min( args.Length, this.parameterTypes.Length );
				
				// The shared argument array is reused on every call, so filling it and invoking
				// must happen under one lock.
				lock ( this.methodInfo )
				{
					// Convert all arguments into their receptions (or default them), then invoke:
					this.methodArguments[0] = sender.Name;
					for ( int i = 0; i < argsCount; ++i )
					{
						if ( args[i] != null )
						{
							// Convert into type
							this.methodArguments[i + 1] = Convert.ChangeType( args[i], this.parameterTypes[i] );
						}
						else
						{
							// Default it
							this.methodArguments[i + 1] = ReflectionHelper.GetDefaultValue( this.parameterTypes[i] );
						}
					}
					// Missing trailing arguments get the parameter type's default value.
					for ( int i = argsCount; i < this.parameterTypes.Length; ++i )
					{
						// Default it
						this.methodArguments[i + 1] = ReflectionHelper.GetDefaultValue( this.parameterTypes[i] );
					}
					// A null target means only static receiver methods can be invoked.
					this.methodInfo.Invoke( null, methodArguments );
				}
			}
			catch ( Exception ex )
			{
				// Builds the signature the sent arguments would need, with null args shown as
				// object.
				var invokeTypes = new Type[args.Length + 1];
				invokeTypes[0] = typeof(string);
				for ( int i = 0; i < args.Length; ++i )
				{
					invokeTypes[i+1] = (args[i] != null ? args[i].GetType() : typeof(object));
				}
				
				var signature = ReflectionHelper.GetMethodSignature( typeof(void), invokeTypes, true );
				Debug.LogErrorFormat( "Unable to invoke Central message receiver method [{0}] on type [{1}].\nExpected a method signature: {2}\nPlease note that parameters can be automatically converted too, if supported.",
				                      this.methodInfo.Name,
				                      this.methodInfo.DeclaringType.FullName, signature );
				Debug.LogException( ex );
			}
		}
		

		/// <summary>
		/// Invokes the receiver method for a message identified by a message ID.
		/// </summary>
		internal override void OnMessageReceived( ComUser sender, int messageID, object[] args )
		{
			OnMessageReceived( sender, args );
		}

		/// <summary>
		/// Invokes the receiver method for a named message.
		/// </summary>
		internal override void OnMessageReceived( ComUser sender, string messageName, object[] args )
		{
			OnMessageReceived( sender, args );
		}
	}
	
	/// <summary>
	/// Invokes a static receiver method for every message on a channel, passing the sender's name,
	/// the message ID or name, and the argument array.
	/// </summary>
	internal sealed class ReflectionAnyMessageReceiver : ReflectionMessageReceiverBase
	{
		/// <summary>
		/// The array of arguments that will always be passed to the invoke method.
		/// </summary>
		private readonly object[] methodArguments = new object[3];
		
		
		/// <summary>
		/// Expects a method taking sender name, message ID or name, and the argument array.
		/// </summary>
		internal ReflectionAnyMessageReceiver( MethodInfo methodInfo ) : base( methodInfo )
		{
		}

		/// <summary>
		/// Raised when any message is received from any user. This method allows you to catch all messages, so use sparingly.
		/// </summary>
		internal override void OnMessageReceived( ComUser sender, int messageID, object[] args )
		{
			try
			{
				lock ( this.methodInfo )
				{
					this.methodArguments[0] = sender.Name;
					this.methodArguments[1] = messageID;
					// The caller's array is passed through as is, without conversion.
					this.methodArguments[2] = args;
					this.methodInfo.Invoke( null, this.methodArguments );
				}
			}
			catch ( Exception ex )
			{
				Debug.LogException( ex );
			}
		}

		/// <summary>
		/// Raised when any message is received from any user. This method allows you to catch all messages, so use sparingly.
		/// </summary>
		internal override void OnMessageReceived( ComUser sender, string messageName, object[] args )
		{
			try
			{
				lock ( this.methodInfo )
				{
					this.methodArguments[0] = sender.Name;
					this.methodArguments[1] = messageName;
					this.methodArguments[2] = args;
					this.methodInfo.Invoke( null, this.methodArguments );
				}
			}
			catch ( Exception ex )
			{
				Debug.LogException( ex );
			}
		}
	}
}
