/*
 * Serializable lookup record for a songbook user type: id, name and code.
 */
using System;

namespace ObsaVia.DTO.Songbook
{
	[Serializable]
	public class SongbookUserTypeDTO
	{
		public int SongbookUserTypeID { get; set; }
		public string TypeName { get; set; }
		public string TypeCode { get; set; }
	}
}
