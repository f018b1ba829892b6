namespace aspNetEmailInternal
{
	internal interface IChecksum
	{
		long Value
		{
			// A long, so the full range of an unsigned 32-bit checksum fits.
			get; //Returns the current value of the checksum
		}
		void	Reset();
		/// <summary>
		/// Adds a single byte value to the checksum.
		/// </summary>
		void	Update(int bval);
		void	Update(byte[] buffer);
		void	Update(byte[] buf, int off, int len);
	}
}
