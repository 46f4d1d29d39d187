/*
 * Wraps one Azure Blob Storage container. Its connection string comes from
 * EnvironmentVariables.PhoneBlobConnection and its name comes from the enum value's description
 * text. The constructor builds the client objects, and the upload, delete and download methods do
 * the storage calls. Each of these methods reports failures through Crashes.TrackError and returns
 * false or null instead of throwing.
 */
using System;
using System.IO;
using ObsaVia.DTO.Enum;
using EvsaRix.Common.Helpers;
using EvsaRix.Models.Enums;
using Microsoft.AppCenter.Crashes;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Auth;
using Microsoft.Azure.Storage.Blob;

namespace EvsaRix.BLL.Azure
{
    public class Storage
    {
        CloudStorageAccount mycloudStorageAccount;
        CloudBlobClient blobClient;
        CloudBlobContainer container;

        /// <summary>
        /// Parse throws on a malformed connection string, so a bad PhoneBlobConnection value fails
        /// at construction time. The container name is the text returned by DescriptionAttribute()
        /// for the given enum value.
        /// </summary>
        public Storage(Enums.AzureContainer azureContainer)
        {
            string blobStorageConnectionString = EnvironmentVariables.PhoneBlobConnection;
            mycloudStorageAccount = CloudStorageAccount.Parse(blobStorageConnectionString);
            blobClient = mycloudStorageAccount.CreateCloudBlobClient();
            container = blobClient.GetContainerReference(azureContainer.DescriptionAttribute());
        }

        //uploads blob to STORAGE USING Microsoft.Azure.Storage.Blob;
        public bool UploadBlob(string fileName, Stream fileStream)
        {
            try
            {
                // CreateIfNotExistsAsync returns true only when it created the container. Public
                // blob-level read access is therefore applied only on first creation, and an
                // existing container keeps its permissions.
                if (container.CreateIfNotExistsAsync().Result)
                {
                    var publicPermissions = new BlobContainerPermissions
                    {
                        PublicAccess = BlobContainerPublicAccessType.Blob
                    };
                    container.SetPermissionsAsync(publicPermissions);
                } 

                var contentType = Path.GetExtension(fileName);
                // Directories are dropped from the blob name: "scans/a/page1.png" is stored as
                // "page1.png", so same-named files from different folders map to one blob.
                var fileToStore = Path.GetFileName(fileName);

                CloudBlockBlob blockBlob = container.GetBlockBlobReference(fileToStore);
                blockBlob.Properties.ContentType = contentType;
                blockBlob.UploadFromStream(fileStream);
                return true;
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
            }
            return false;
        }

        public bool DeleteBlobIfExist(string fileName)
        {
            try
            {
                // DeleteIfExists returns false when no such blob exists, which looks the same as a
                // caught failure. fileName is used as given, without the Path.GetFileName
                // reduction that UploadBlob applies.
                return container.GetBlockBlobReference(fileName).DeleteIfExists();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            return false;
        }

        public MemoryStream DownloadBlob(string filetoDownload)
        {
            try
            {
                var blobReference = container.GetBlockBlobReference(filetoDownload);
                var memStream = new MemoryStream();
                // After the download, the stream's Position sits at its end, so callers must
                // rewind it before reading. The caller owns the returned MemoryStream, and null
                // means the download failed.
                blobReference.DownloadToStream(memStream);
                return memStream;
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return null;
        }
    }
}
