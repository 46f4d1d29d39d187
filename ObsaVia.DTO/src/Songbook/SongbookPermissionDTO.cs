/*
 * Serializable shapes for songbook access: a flat row naming a songbook, its owner and a group,
 * and a request carrying a songbook id and email addresses.
 */
using System;
using System.Collections.Generic;

namespace ObsaVia.DTO.Songbook
{
	[Serializable]
	public class SongbookPermissionDTO
	{
		public int SongbookID { get; set; }
		public string SongbookName { get; set; }
		public string SongbookOwner { get; set; }
		public int GroupID { get; set; }
		public string GroupName { get; set; }
	}

	[Serializable]
	public class SongbookPermissionRequestDTO
	{
		public int SongbookID { get; set; }
		/// <summary>
		/// Emails has no initializer, so it stays null until a caller or deserializer sets it.
		/// </summary>
		public List<string> Emails { get; set; }
	}
}
