/*
 * Starts and ends practice sessions on the server. Each method builds a request object, posts it
 * through CommsManager.PostAsync and copies the returned PracticeResponse field by field into a
 * PracticeViewModel. Exceptions never reach the caller: a default-constructed view model comes
 * back instead.
 */
using System;
using System.Threading.Tasks;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Models.Practice;
using Microsoft.AppCenter.Crashes;
using ObsaVia.DTO.Device;

namespace EvsaRix.BLL.Practice
{
	public class Practice
	{
		/// <summary>
		/// Starts a practice session on the server and maps the returned record to a view model.
		/// </summary>
		public async Task<PracticeViewModel> CreatePractice(int SongLibraryId,
													int SongbookId,
													int? PartId,
													string PartName,
													DateTime StartAt,
													DateTime? EndAt,
													float SongStartAt,
													float? SongEndAt,
													bool IsRecording
													)
		{
			try
			{
				// A SongbookId of zero or below is sent as null, so 0 or -1 becomes null while 5
				// stays 5; every other argument passes through unchanged.
				var request = new CreatePracticeRequest()
				{
					SongLibraryId = SongLibraryId,
					SongbookId = SongbookId <= 0 ? (int?)null : SongbookId,
					PartId = PartId,
					PartName = PartName,
					StartAt = StartAt,
					EndAt = EndAt,
					SongStartAt = SongStartAt,
					SongEndAt = SongEndAt,
					IsRecording = IsRecording
				};

				// The response type comes first and the request type second; an exception from the
				// call or the mapping below falls to the catch.
				var response = await CommsManager.PostAsync<PracticeResponse, CreatePracticeRequest>(request);

				return new PracticeViewModel()
				{
					PracticeId = response.PracticeId,
					SongLibraryId = response.SongLibraryId,
					SongbookId = response.SongbookId,
					PartId = response.PartId,
					PartName = response.PartName,
					StartAt = response.StartAt,
					EndAt = response.EndAt,
					SongStartAt = response.SongStartAt,
					SongEndAt = response.SongEndAt,
					IsRecording = response.IsRecording
				};
			}
			catch (Exception)
			{
				// Returning an empty model instead of throwing means callers must detect failure
				// from its default values.
				return new PracticeViewModel();
			}
		}

		/// <summary>
		/// Ends a session by sending only its end times; the other fields come back from the
		/// server's record.
		/// </summary>
		public async Task<PracticeViewModel> UpdatePractice(int PracticeId, DateTime? EndAt, float? SongEndAt)
		{
			try
			{
				// Only the id and the end times are sent, so StartAt, PartId and the other fields
				// come from the server's record.
				var request = new UpdatePracticeRequest()
				{
					PracticeId = PracticeId,
					EndAt = EndAt,
					SongEndAt = SongEndAt
				};

				var response = await CommsManager.PostAsync<PracticeResponse, UpdatePracticeRequest>(request);

				// This is the same mapping as in CreatePractice; keep the two in step when
				// PracticeResponse changes.
				return new PracticeViewModel()
				{
					PracticeId = response.PracticeId,
					SongLibraryId = response.SongLibraryId,
					SongbookId = response.SongbookId,
					PartId = response.PartId,
					PartName = response.PartName,
					StartAt = response.StartAt,
					EndAt = response.EndAt,
					SongStartAt = response.SongStartAt,
					SongEndAt = response.SongEndAt,
					IsRecording = response.IsRecording
				};
			}
			catch (Exception)
			{
				return new PracticeViewModel();
			}
		}
	}
}
