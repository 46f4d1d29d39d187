/*
 * Serializable pair of a nullable user id and an availability flag.
 */
using System;

namespace ObsaVia.DTO.User
{
	[Serializable]
	public class UserPartialDetails
	{
		public int? KWSUserId { get; set; }
		public bool IsAvailable { get; set; }
	}
}
