/*
 * Pairs a song deletion request, keyed by library id and email, with a response that carries an
 * error list.
 */
using ObsaVia.DTO.Account;
using System.Collections.Generic;

namespace ObsaVia.DTO.Device
{
	[ApiCall(true, "/api/SongLibrary/DeleteSong", typeof(DeleteSongReponse))]
	public class DeleteSongRequest : Message 
	{
		public int SongLibraryId { get; set; }
		public string Email { get; set; }
	}

	public class DeleteSongReponse : Message
	{
		public List<string> ErrorList { get; set; }
	}
}
