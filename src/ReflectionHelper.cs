namespace CalmCentral
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using UnityEngine;
	
	/// <summary>
	/// Finds the classes, methods and attributes that the communication system joins up. Attributes are matched by
	/// their type name.
	/// </summary>
	internal static class ReflectionHelper
	{
		/// <summary>
		/// Gets every class in the loaded assemblies that carries an attribute named as <c>T</c>.
		/// </summary>
		internal static Type[] GetClasses<T>( bool inherit )
		{
			var result = new List<Type>();
			foreach ( var assembly in AppDomain.CurrentDomain.GetAssemblies() )
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch ( ReflectionTypeLoadException ex )
				{
					// Keep the types that could be loaded.
					types = ex.Types;
				}
				
				foreach ( var type in types )
				{
					if ( type != null && type.IsClass && GetAttributeWithName( type.GetCustomAttributes( inherit ), typeof(T).Name, false ) != null )
						result.Add( type );
				}
			}
			return result.ToArray();
		}
		
		/// <summary>
		/// Gets the first attribute whose type is named <c>name</c>, or with <c>includeBaseTypes</c>, whose type has a
		/// base type of that name. Returns null if there is none.
		/// </summary>
		internal static object GetAttributeWithName( object[] attributes, string name, bool includeBaseTypes )
		{
			foreach ( var attribute in attributes )
			{
				for ( var type = attribute.GetType(); type != null; type = ( includeBaseTypes ? type.BaseType : null ) )
				{
					if ( type.Name == name )
						return attribute;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Reads the public property <c>propertyName</c> of <c>obj</c>; false if there is none or its value is no <c>T</c>.
		/// </summary>
		internal static bool TryGetPropertyValue<T>( object obj, string propertyName, out T value )
		{
			var property = obj.GetType().GetProperty( propertyName );
			var result = ( property != null ? property.GetValue( obj, null ) : null );
			if ( result is T )
			{
				value = (T)result;
				return true;
			}
			value = default(T);
			return false;
		}
		
		/// <summary>
		/// Gets the static methods of <c>type</c>, public or not, that carry an attribute named as <c>T</c>.
		/// </summary>
		internal static MethodInfo[] GetMethods<T>( Type type )
		{
			var methods = type.GetMethods( BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic );
			return Array.FindAll( methods, method => GetAttributeWithName( method.GetCustomAttributes( false ), typeof(T).Name, false ) != null );
		}
		
		/// <summary>
		/// Keeps the methods that return <c>returnType</c> and whose first parameters are <c>parameterTypes</c>; with
		/// <c>allowMoreParameters</c> more may follow, and with <c>staticOnly</c> the method must be static.
		/// Each method that is dropped is logged with the signature it needed.
		/// </summary>
		internal static MethodInfo[] FilterMethodsByRequirements( MethodInfo[] methods, bool allowMoreParameters, bool staticOnly, Type returnType, params Type[] parameterTypes )
		{
			return Array.FindAll( methods, method =>
			{
				var pars = method.GetParameters();
				bool matches = method.ReturnType == returnType && ( method.IsStatic || !staticOnly )
					&& ( pars.Length == parameterTypes.Length || ( allowMoreParameters && pars.Length > parameterTypes.Length ) );
				for ( int i = 0; matches && i < parameterTypes.Length; ++i )
				{
					matches = ( pars[i].ParameterType == parameterTypes[i] );
				}
				
				if ( !matches )
				{
					Debug.LogErrorFormat( "The method [{0}] on type [{1}] is not joined, since it needs the signature: {2}{3}",
					                      method.Name, method.DeclaringType.FullName,
					                      GetMethodSignature( returnType, parameterTypes, staticOnly ), ( allowMoreParameters ? " (more parameters may follow)" : "" ) );
				}
				return matches;
			} );
		}
		
		/// <summary>
		/// Gets the default value of <c>type</c>: a zeroed value type, else null.
		/// </summary>
		internal static object GetDefaultValue( Type type )
		{
			return ( type.IsValueType ? Activator.CreateInstance( type ) : null );
		}
		
		/// <summary>
		/// Gets a readable method signature, such as <c>static void (String, Int32)</c>.
		/// </summary>
		internal static string GetMethodSignature( Type returnType, Type[] parameterTypes, bool isStatic )
		{
			return string.Format( "{0}{1} ({2})", ( isStatic ? "static " : "" ), ( returnType == typeof(void) ? "void" : returnType.Name ),
			                      string.Join( ", ", Array.ConvertAll( parameterTypes, type => type.Name ) ) );
		}
	}
}
