/*
 * Sends a base64-encoded PDF song to the server on behalf of the signed-in user. It can send the
 * PDF inline in the request. Alternatively it decodes the PDF, stores the bytes as a blob in the
 * Songs storage container, and sends only the blob name. Both paths take the email from the
 * current SessionUser and discard the server response.
 */
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.BLL.Azure;
using EvsaRix.Models.Session;
using ObsaVia.DTO.Device;
using ObsaVia.DTO.Enum;
using Microsoft.AppCenter.Crashes;
using System;
using System.IO;

namespace EvsaRix.BLL.SongLibrary
{
    public class PDFUpload
    {
        /// <summary>
        /// The whole base64 string goes in the request body. Any exception is reported to App
        /// Center and swallowed, so the caller never learns whether the upload worked.
        /// </summary>
        public void Upload(string pdfString, string SongName, int InitialTempo)
        {
            try
            {
                var request = new PDFUploadRequest
                {
                   PdfString = pdfString,
                   Email = SessionHandler.Use<SessionUser>().Email,
                   SongName = SongName,
                   InitialTempo = InitialTempo

                };
                var response = CommsManager.SendAndReceive<PDFUploadResponse, PDFUploadRequest>(request);
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }

        public void Upload_Blob(string pdfString, string SongName, int InitialTempo, string SongbookID)
        {
            // A fresh GUID name makes each call create a new blob, and that name is what the
            // server receives as BlobLocation.
            var fileName = $"{Guid.NewGuid()}.pdf";
            var storage = new Storage(Enums.AzureContainer.Songs);
            // If the blob upload returns false, no request is sent. Invalid base64 throws
            // FormatException here, and this method has no catch, so it reaches the caller.
            if (!storage.UploadBlob(fileName, new MemoryStream(Convert.FromBase64String(pdfString))))
                return;

            var request = new PDFUploadRequest_Blob
            {
                BlobLocation = fileName,
                Email = SessionHandler.Use<SessionUser>().Email,
                SongName = SongName,
                InitialTempo = InitialTempo,
                SongbookID = SongbookID
            };
            var response = CommsManager.SendAndReceive<PDFUploadResponse, PDFUploadRequest_Blob>(request);

        }
    }
}
