/*
 * Serializable link between a songbook and a sheet music file, holding both ids with optional
 * nested objects, deleted and active flags, and creation and modification audit fields.
 */
using System;
using ObsaVia.DTO.SongLibrary;
using ObsaVia.DTO.SheetMusic;

namespace ObsaVia.DTO.Songbook
{
	[Serializable]
	public class SongbookSheetMusicDTO
	{
		public int SongbookSheetMusicID { get; set; }
		public int SongbookID { get; set; }
		/// <summary>
		/// Nothing in this class keeps the id properties consistent with their nested objects; each
		/// is set independently.
		/// </summary>
		public SongbookDTO Songbook { get; set; }
		public int SheetMusicFileID { get; set; }
		public SheetMusicFileDTO SheetMusicFile { get; set; }
		public bool IsDeleted { get; set; }
		public bool IsActive { get; set; }
		public DateTime DateCreated { get; set; }
		public string CreatedByID { get; set; }
		public DateTime DateModified { get; set; }
		public string ModifiedByID { get; set; }
	}
}
