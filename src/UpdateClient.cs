/*
 * Sends product update queries to the update server through one RestWrapper built from the given
 * path. Each method builds a request, sends the channel and architecture as enum names, and posts
 * it under "ProductUpdates/" as UTF-16 JSON. The two update methods return null for an empty reply
 * and otherwise a deserialized UpdateProductResponse. AreUpdatesAvailable returns only the
 * wrapper's success flag. Exceptions from the wrapper or Json.NET are not caught here.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using TELTATRO.CoreKit;

namespace TELTATRO.ActivationCommonKit
{
    //Summary:
    //      Client wrapper for communication with the product updates server
    public class UpdateClient : IDisposable
    {
        /// <summary>
        /// Kept for the Path property; requests go through mClient.
        /// </summary>
        private string mPath;
        private RestWrapper mClient;

        public string Path
        {
            get
            {
                return mPath;
            }
        }

        /// <summary>
        /// Unlike ActivationClient, no proxy is handed to the wrapper.
        /// </summary>
        public UpdateClient(string path)
        {
            mPath = path;
            mClient = new RestWrapper(path);
        }

        public void Dispose()
        {
            if (mClient != null)
            {
                mClient.Dispose();
            }
        }

        /// <summary>
        /// Channel and architecture go out as their enum names through ToString, so a renamed enum
        /// member changes what is sent.
        /// </summary>
        public async Task<UpdateProductResponse> UpdateProduct(string licenseKey, string productCode, UpdateChannelTypes updateChannelType, UpdateArchitectureType updateArchitectureType, UpdateVersion appVersion)
        {
            UpdateProductRequest data = new UpdateProductRequest()
            {
                LicenseKey = licenseKey,
                ProductCode = productCode,
                UpdateChannel = updateChannelType.ToString(),
                UpdateArchitecture = updateArchitectureType.ToString(),
                ProductVersion = appVersion
            };
            HttpContent content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.Unicode, "application/json");
            string resultString = await mClient.PostData("ProductUpdates/update", content);
            // A null or empty reply gives null, so callers must check before use.
            if (string.IsNullOrEmpty(resultString) == true)
            {
                return null;
            }

            UpdateProductResponse response = JsonConvert.DeserializeObject<UpdateProductResponse>(resultString);
            return response;
        }

        /// <summary>
        /// Same as UpdateProduct but without a license key, posted to the off-maintenance route,
        /// with the same null result for an empty reply.
        /// </summary>
        public async Task<UpdateProductResponse> UpdateProductOffMaintenance(string productCode, UpdateChannelTypes updateChannelType, UpdateArchitectureType updateArchitectureType, UpdateVersion appVersion)
        {
            UpdateProductOffMaintenanceRequest data = new UpdateProductOffMaintenanceRequest()
            {
                ProductCode = productCode,
                UpdateChannel = updateChannelType.ToString(),
                UpdateArchitecture = updateArchitectureType.ToString(),
                ProductVersion = appVersion
            };
            HttpContent content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.Unicode, "application/json");
            string resultString = await mClient.PostData("ProductUpdates/updateOffMaintenance", content);
            if (string.IsNullOrEmpty(resultString) == true)
            {
                return null;
            }

            UpdateProductResponse response = JsonConvert.DeserializeObject<UpdateProductResponse>(resultString);
            return response;
        }

        /// <summary>
        /// Sends the same request as UpdateProduct but reads no body; true means the wrapper
        /// reported success for the check route.
        /// </summary>
        public async Task<bool> AreUpdatesAvailable(string licenseKey, string productCode, UpdateChannelTypes updateChannelType, UpdateArchitectureType updateArchitectureType, UpdateVersion appVersion)
        {
            UpdateProductRequest data = new UpdateProductRequest()
            {
                LicenseKey = licenseKey,
                ProductCode = productCode,
                UpdateChannel = updateChannelType.ToString(),
                UpdateArchitecture = updateArchitectureType.ToString(),
                ProductVersion = appVersion
            };
            HttpContent content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.Unicode, "application/json");
            bool updateAvailable = await mClient.PostDataCheck("ProductUpdates/areUpdatesAvailable", content);
            return updateAvailable;
        }

        /// <summary>
        /// Prints the exception with its stack trace to standard output and does not rethrow.
        /// </summary>
        protected void HandleException(Exception error)
        {
            System.Console.WriteLine(error.ToString());
        }
    }
}
