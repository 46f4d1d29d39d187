/*
 * Serializable lookup record for a song visibility type, holding an id, code and name.
 */
using System;

namespace ObsaVia.DTO.SongLibrary
{
	[Serializable]
	public class SongVisibilityTypeDTO
	{
		public static class Codes
		{
			public const string Everyone = "E";
			public const string EnterprisesOnly = "EO";
			/// <summary>
			/// The constant name and its code differ: OnlyMe holds "NV".
			/// </summary>
			public const string OnlyMe = "NV";
		}

		public int SongVisibilityTypeID { get; set; }
		public string TypeCode { get; set; }
		public string TypeName { get; set; }
	}
}
