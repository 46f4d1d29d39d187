/*
 * Serializable lookup record for a song sharing type, holding an id, code and name.
 */
using System;

namespace ObsaVia.DTO.SongLibrary
{
	[Serializable]
	public class SongShareTypeDTO
	{
		/// <summary>
		/// Constants to compare against TypeCode instead of repeating string literals.
		/// </summary>
		public class Codes
		{
			public const string Everyone = "E";
			public const string EnterprisesOnly = "EO";
			public const string NoSharingAllowed = "NSA";
		}

		public int SongShareTypeID { get; set; }
		public string TypeCode { get; set; }
		public string TypeName { get; set; }
	}
}
