/*
 * Serializable shapes linking groups to songbooks: one holds link and songbook ids with an
 * optional nested songbook, the other a flat summary with names and a song count.
 */
using System;

namespace ObsaVia.DTO.Songbook
{
	[Serializable]
	public class SongbookGroupDTO
	{
		public int SongbookGroupID { get; set; }
		public int SongbookID { get; set; }
		public SongbookDTO Songbook { get; set; }
	}

	[Serializable]
	public class SongbookGroupInfoDTO
	{
		public int GroupID { get; set; }
		public string GroupName { get; set; }
		public int SongbookID { get; set; }
		public string SongbookName { get; set; }
		public int NumSongs { get; set; }
	}
}
