using System;

namespace ObsaVia.DTO.Songbook
{
	[Serializable]
	public class SongbookDTO
	{
		public int SongbookID { get; set; }
		public string SongbookName { get; set; }
		public string SongbookDescription { get; set; }
		/// <summary>
		/// Compared with the session UserId to tell the owner.
		/// </summary>
		public string CreatedByID { get; set; }
		public bool IsDefault { get; set; }
	}
}
