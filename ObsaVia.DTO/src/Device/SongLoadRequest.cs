/*
 * Describes a loaded song for playback: timing values, raw track data, visual note tracks and
 * songbook settings. TrackInfo wraps one SongScreenDTO and clears its visual tracks on
 * construction. AddVisualTrack then appends one Track per call and returns that same instance.
 */
using MidiReader.Classes;
using System;
using System.Collections.Generic;

namespace ObsaVia.DTO.Device
{
	public class SongScreenDTO
	{
		public string SongId { get; set; }
		public string SongTitle { get; set; }
		/// <summary>
		/// Int ticks over float ppqn divides as float, so 1920 ticks at 480 ppqn gives 4.0; a zero
		/// ppqn gives infinity, or NaN when ticks are also zero.
		/// </summary>
		public float worldLength { get { return totalTicks / ppqn; } }
		public double song_length { get; set; }
		public double bars { get; set; }
		public List<Track> VisualTracks { get; set; }
		public int CountInDelay { get; set; }
		public float beat_width { get; set; }
		public int index { get; set; }
		public Dictionary<float, float> bpmChanges { get; set; }
		public float bpm { get; set; }
		public float ppqn { get; set; }
		public int numerator { get; set; }
		public int totalTicks { get; set; }
		public List<List<TrackData>> Tracks { get; set; }
		public int shiftAmount { get; set; }
		public string SongMediaTitle { get; set; }
		public string SongBookID { get; set; }
		public Dictionary<string, string> partNameOverides { get; set; }
		public List<int> MutedTracks { get; set; }
		public int BpmOverride { get; set; }
		public bool IsSongbookOwner { get; set; }
		public bool IsDefault { get; set; }
		public string SongbookOwnerID { get; set; }
		public string SongBookName { get; set; }
		public bool skipPartSelection { get; set; }
	}

	public class Track
	{
		public string Name { get; set; }
		public List<List<Note>> Notes { get; set; }
		public double StartingPosition { get; set; }
		public bool IsMuted { get; set; }
	}

	public class Note
	{
		public Double Length { get; set; }
		public Double NoteOffset { get; set; }
		public int MidiNoteNumber { get; set; }
		public bool IsRestNote { get; set; }
	}

	public class TrackInfo
	{
		private SongScreenDTO dto = new SongScreenDTO();

		public TrackInfo(SongScreenDTO DTO)
		{
			// The caller's instance is changed in place, and any visual tracks it already held are
			// discarded; a null argument throws on the next line.
			dto = DTO;
			dto.VisualTracks = new List<Track>();
		}

		public SongScreenDTO AddVisualTrack(string Trackname, List<Note> notes)
		{
			if (dto.VisualTracks == null)
				dto.VisualTracks = new List<Track>();

			Track tr = new Track()
			{
				Notes = new List<List<Note>>(),
				Name = Trackname
			};

			// Each note is copied into its own single-element inner list, so three notes give
			// three lists; StartingPosition and IsMuted keep their defaults.
			foreach (Note note in notes)
			{
				tr.Notes.Add(
					new List<Note>() {
						new Note()
						{
							Length = note.Length,
							MidiNoteNumber = note.MidiNoteNumber,
							IsRestNote = note.IsRestNote,
							NoteOffset = note.NoteOffset
						}
					}
				);
			}

			dto.VisualTracks.Add(tr);
			return dto;
		}
	}
}
