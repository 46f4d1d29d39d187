/*
 * Serializable payload pairing a library id with a string-to-string map of override values.
 */
using System;
using System.Collections.Generic;

namespace ObsaVia.DTO.SongLibrary
{
	[Serializable]
	public class OverridePartNamesDTO
	{
		public Dictionary<string, string> JsonOverrides { get; set; }

		public string LibraryId { get; set; }
	}
}
