namespace Brivizo.DrawBucketing
{
	/// <summary>
	/// Describes a uniform going to a given program. Pretty much just a string and some data.
	/// </summary>
	public readonly struct ProgramUniform
	{
		/// <summary>
		/// The name of the uniform to set
		/// </summary>
		public readonly string Name;
		/// <summary>
		/// The value of the uniform to set
		/// </summary>
		public readonly object Value;
		/// <summary>
		/// The value is boxed as an object. Its type must match what the consuming program expects.
		/// </summary>
		public ProgramUniform(string name, object value)
		{
			Name = name;
			Value = value;
		}
	}
}
