using System;

namespace ObsaVia.DTO.SongLibrary
{
	/// <summary>
	/// One song of a song list. SongMediaName is the MIDI file name; empty means Title plus ".mid".
	/// </summary>
	[Serializable]
	public class SongLibraryDTO
	{
		public int SongLibraryID { get; set; }
		public string SongLibraryName { get; set; }
		public string SongLibraryDescription { get; set; }
		public string SongMediaName { get; set; }
		public SongState State { get; set; }
		public bool IsDefault { get; set; }
		public string SongbookName { get; set; }
	}
}
