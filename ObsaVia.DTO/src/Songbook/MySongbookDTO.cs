using System;

namespace ObsaVia.DTO.Songbook
{
	/// <summary>
	/// A songbook the user created or was invited to; IsAccepted false is a pending invitation.
	/// </summary>
	[Serializable]
	public class MySongbookDTO
	{
		public int SongbookID { get; set; }
		public string SongbookName { get; set; }
		public string Owner { get; set; }
		public string CreatedByID { get; set; }
		public int SongCount { get; set; }
		public bool IsAccepted { get; set; }
		public string SharedMessage { get; set; }
	}
}
