namespace Brivizo.FNAEXT
{
	/// <summary>
	/// A voice of the FNA backend that FNAAudio.CheckEnded polls.
	/// </summary>
	internal interface IFNAInstance
	{
		/// <summary>Stops the voice if it has finished.</summary>
		void CheckEnded();
	}
}
