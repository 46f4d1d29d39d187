/*
 * Serializable class with no members; it carries nothing but its type.
 */
using System;

namespace ObsaVia.DTO.SheetMusic
{
	[Serializable]
	public class SheetMusicFileDTO
	{
	}
}
