/*
 * Serializable lookup record pairing a numeric id with a type code and display name.
 */
using System;

namespace ObsaVia.DTO.SongLibrary
{
	[Serializable]
	public class SongLevelTypeDTO
	{
		public int SongLevelTypeID { get; set; }
		public string TypeCode { get; set; }
		public string TypeName { get; set; }
	}
}
