/*
 * vCard option enums for sound, delivery address, photo and telephone types.
 */
using System;

namespace aspNetEmail.vCardWriter
{
	[Serializable]
	[CLSCompliant(true)]
	public enum SoundType
	{
		WAVE = 1,
		PCM = 2,
		AIFF = 3
	}
	
	/// <summary>
	/// Powers of two, so types can be combined, e.g. HOME | PARCEL = 24, though no Flags attribute
	/// is set.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public enum DeliveryAddressType
	{
		DOM = 1,
		INTL = 2,
		POSTAL = 4,
		PARCEL = 8,
		HOME = 16,
		WORK = 32
	}
	
	[Serializable]
	[CLSCompliant(true)]
	public enum PhotoType
	{
		GIF = 1,
		CGM = 2,
		WMF = 3,
		BMP = 4,
		MET = 5,
		PMB = 6,
		DIB = 7,
		PICT = 8,
		TIFF = 9,
		PS = 10,
		PDF = 11,
		JPEG = 12,
		MPEG = 13,
		MPEG2 = 14,
		AVI = 15,
		QTIME = 16,
		PNG = 17
	}
	
	/// <summary>
	/// Also powers of two: WORK | VOICE | PREF = 11.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public enum TelephoneType
	{
		PREF = 1,
		WORK = 2,
		HOME = 4,
		VOICE = 8,
		FAX = 16,
		MSG = 32,
		CELL = 64,
		PAGER = 128,
		BBS = 256,
		MODEM = 512,
		CAR = 1024,
		ISDN = 2048,
		VIDEO = 4096
	}
}
