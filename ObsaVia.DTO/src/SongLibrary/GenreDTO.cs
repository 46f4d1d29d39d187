using System;

namespace ObsaVia.DTO.SongLibrary
{
	/// <summary>
	/// The app matches genres by exact Name.
	/// </summary>
	[Serializable]
	public class GenreDTO
	{
		public int GenreId { get; set; }
		public string Name { get; set; }
	}
}
