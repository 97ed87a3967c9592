/*
 * Defines the exception types thrown for a second game container, a missing attribute, a missing
 * constructor and a failed reflection lookup. Each constructor that takes types or no arguments
 * builds a message and chains down to the (message, innerException) constructor, which passes both
 * on to Exception.
 */
using System;

#pragma warning disable 1591 // Disable missing XML comment warning

namespace Brivizo;
#region Game Exceptions
public class GameReferenceException : Exception
{
	/// <summary>
	/// The default message describes assigning a container to MainLoop while one is already held.
	/// </summary>
	public GameReferenceException()
		: this( "GameContainer set on MainLoop when another instance was set already." )
	{

	}

	public GameReferenceException( string message )
		: this( message, null ) { }

	public GameReferenceException( string message, Exception innerException )
		: base( message, innerException ) { }
}

public class MissingAttributeException : Exception
{
	public MissingAttributeException( Type source, Type attribute )
		: this( source, attribute, null ) { }

	/// <summary>
	/// Reads FullName of both types while formatting the message, so neither may be null.
	/// </summary>
	public MissingAttributeException( Type source, Type attribute, Exception innerException )
		: this( $"Missing attribute of type {attribute.FullName} on type {source.FullName}.", innerException ) { }

	public MissingAttributeException( string message )
		: this( message, null ) { }

	public MissingAttributeException( string message, Exception innerException )
		: base( message, innerException ) { }
}


public class MissingConstructorException : Exception
{
	public MissingConstructorException( Type source, params Type[] signature )
		: this( source, null, signature ) { }

	public MissingConstructorException( Type source, Exception innerException, params Type[] signature )
		: this( MissingConstructorException.GetMessage( source, signature ), innerException ) { }

	public MissingConstructorException( string message )
		: this( message, null ) { }

	public MissingConstructorException( string message, Exception innerException )
		: base( message, innerException ) { }

	/// <summary>
	/// Joins the parameter type names with commas: for a source whose FullName is Foo and a
	/// signature of int and string this gives "Missing constructor: new Foo(System.Int32,
	/// System.String).", and an empty signature gives "new Foo().".
	/// </summary>
	private static string GetMessage( Type source, params Type[] signature )
	{
		string message = "Missing constructor: new {0}({1}).{2}", sSig = "";

		foreach( Type t in signature )
			sSig += ( sSig == "" ? t.FullName : ", " + t.FullName );

		string exception = "";
		return string.Format( message, source.FullName, sSig, exception );
	}

}



/// <summary>
/// Thrown when a type or member looked up by reflection is missing or does not fit.
/// </summary>
public class TypeReflectionException : Exception
{
	public TypeReflectionException( string message )
		: this( message, null ) { }

	public TypeReflectionException( string message, Exception innerException )
		: base( message, innerException ) { }
}

#endregion
#pragma warning restore 1591 // Re-enable warning
