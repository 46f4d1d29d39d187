/*
 * Serializable flat summary of one songbook for tile display: ids, name, creation date, song and
 * member counts, and a color string.
 */
using System;

namespace ObsaVia.DTO.Songbook
{
	[Serializable]
	public class SongbookTileDTO
	{
		public int GroupID { get; set; }
		public int SongbookID { get; set; }
		public string SongbookName { get; set; }
		public DateTime DateCreated { get; set; }
		public int NumSongs { get; set; }
		public int NumMembers { get; set; }
		public string Color { get; set; }
	}
}
