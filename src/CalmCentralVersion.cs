namespace CalmCentral
{
	using System;
	
	/// <summary>
	/// Holds the package version; the dll version is kept separately so the two can be compared.
	/// </summary>
	public static class CalmCentralVersion
	{
		/// <summary>
		/// The current version of the CalmCentral package.
		/// </summary>
		public const string VersionString = "1.1.1";
		
		/// <summary>
		/// The current version of the CalmCentral dll's, as defined within the assembly info of the .net dll files.
		/// 
		/// A missmatch between the dll version and the package version likely indicates library misuse.
		/// </summary>
		internal const string DllVersionString = "1.0.0";

		/// <summary>
		/// The <see cref="Version"/> object representing <see cref="VersionString"/>.
		/// </summary>
		public static readonly Version Version = new Version( VersionString );
	}
}
