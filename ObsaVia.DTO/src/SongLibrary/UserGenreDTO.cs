using System;

namespace ObsaVia.DTO.SongLibrary
{
	/// <summary>
	/// A saved genre choice; the app reads none of its fields.
	/// </summary>
	[Serializable]
	public class UserGenreDTO
	{
	}
}
