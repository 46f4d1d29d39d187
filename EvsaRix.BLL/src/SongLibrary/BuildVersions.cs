/*
 * Wraps a list of songbooks, or one songbook's songs, with the UTC time it was captured. The data
 * constructors set that time, while the empty constructors leave it at DateTime's default.
 */
using System;
using System.Collections.Generic;
using ObsaVia.DTO.Songbook;
using ObsaVia.DTO.SongLibrary;

namespace EvsaRix.BLL.SongLibrary
{
	public class LocalDBSongbooks
	{
		public List<MySongbookDTO> songbooks { get; set; }
		public DateTime OfflineUpdatedAt { get; set; }
		public LocalDBSongbooks()
		{
		}

		public LocalDBSongbooks(List<MySongbookDTO> _songbooks)
		{
			// UTC keeps the stamp independent of the device's time zone.
			OfflineUpdatedAt = DateTime.UtcNow;
			this.songbooks = _songbooks;
		}
	}

	public class LocalDBSongbook
	{
		public string SongbookID;

		public List<SongLibraryDTO> SongList { get; set; }

		public DateTime OfflineUpdatedAt { get; set; }

		public LocalDBSongbook()
		{
		}

		public LocalDBSongbook(string _SongbookID, List<SongLibraryDTO> _SongList)
		{
			this.SongbookID = _SongbookID;
			OfflineUpdatedAt = DateTime.UtcNow;
			this.SongList = _SongList;
		}
	}
}
