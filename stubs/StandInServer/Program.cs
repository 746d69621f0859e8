// STAND-IN: this program stands in for the activation server and the product updates server,
// which can't be had. Activation/* is a licence server: it always refuses and holds no keys.
// ProductUpdates/updateOffMaintenance answers from releases.json beside it; the routes that carry
// a licence key keep the licence check in force. A route it does not serve gets 404.
// Start: dotnet run --project stubs/StandInServer -- http://127.0.0.1:5080/
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TELTATRO.ActivationCommonKit;

namespace StandInServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(args[0]);
            Console.WriteLine("Stand-in server listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Answers requests under the prefix (which ends in "/") until the listener is stopped.
        /// </summary>
        public static HttpListener Start(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            string basePath = new Uri(prefix).AbsolutePath;
            Task.Run(async () =>
            {
                while (listener.IsListening == true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Answer(context, context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath.Substring(basePath.Length));
                }
            });
            return listener;
        }

        private static void Answer(HttpListenerContext context, string route)
        {
            HttpListenerResponse response = context.Response;
            object answer = null;
            try
            {
                switch (route)
                {
                    case "POST Activation/activateProduct":
                    case "POST Activation/validateActivation":
                    case "POST Activation/validatePulseActivation":
                        answer = new AppActivation(null, ActivationStatusCode.InvalidLicenseKey, null, null);
                        break;
                    case "POST Activation/canActivateProduct":
                        answer = CanProductActivateResponseTypes.InvalidLicenseKey;
                        break;
                    case "POST Activation/requestSession":
                        answer = new SessionResponse() { Code = SessionRequestCode.InvalidLicenseKey };
                        break;
                    case "PUT Activation/releaseProductActivation":
                    case "PUT Activation/releaseSession":
                    case "PUT Activation/sessionPing":
                    case "POST Activation/validateActiveSession":
                    case "POST Activation/registerUser":
                    case "POST ProductUpdates/areUpdatesAvailable":
                        response.StatusCode = (int)HttpStatusCode.Forbidden;
                        break;
                    case "POST ProductUpdates/update":
                        UpdateProductRequest request = Read<UpdateProductRequest>(context.Request);
                        answer = new UpdateProductResponse() { ResponseCode = LicenseKey.VerifyLicenseKey(request.LicenseKey) == true ? UpdateProductResponseCode.LicenseKeyNotFound : UpdateProductResponseCode.LicenseKeyInvalid };
                        break;
                    case "POST ProductUpdates/updateOffMaintenance":
                        answer = FindUpdate(Read<UpdateProductOffMaintenanceRequest>(context.Request));
                        break;
                    default:
                        bool isPulseUsers = route.StartsWith("GET Activation/getPulseUsers/") == true && route.Split('/').Length == 4;
                        response.StatusCode = (int)(isPulseUsers == true ? HttpStatusCode.Forbidden : HttpStatusCode.NotFound);
                        break;
                }
                if (answer != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                    response.ContentType = "application/json; charset=utf-8";
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
            catch (Exception error)
            {
                Console.WriteLine(error.ToString());
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            response.Close();
        }

        /// <summary>
        /// Reads the JSON body in the charset that its Content-Type names (UTF-16 from the clients).
        /// </summary>
        private static T Read<T>(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// The newest listed release of the product, channel and architecture that is newer than
        /// the version sent.
        /// </summary>
        private static UpdateProductResponse FindUpdate(UpdateProductOffMaintenanceRequest request)
        {
            UpdateProductResponse response = new UpdateProductResponse();
            List<Release> releases = JsonConvert.DeserializeObject<List<Release>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "releases.json")));
            if (Enum.GetNames(typeof(UpdateChannelTypes)).Contains(request.UpdateChannel) == false)
            {
                response.ResponseCode = UpdateProductResponseCode.UnknownUpdateChannel;
            }
            else if (Enum.GetNames(typeof(UpdateArchitectureType)).Contains(request.UpdateArchitecture) == false)
            {
                response.ResponseCode = UpdateProductResponseCode.UnknownUpdateArchitecture;
            }
            else if (releases.Any(r => r.ProductCode == request.ProductCode) == false)
            {
                response.ResponseCode = UpdateProductResponseCode.UnknownProduct;
            }
            else
            {
                Release newest = releases.Where(r => r.ProductCode == request.ProductCode && r.UpdateChannel == request.UpdateChannel && r.UpdateArchitecture == request.UpdateArchitecture && ToVersion(r.ProductVersion) > ToVersion(request.ProductVersion))
                    .OrderByDescending(r => ToVersion(r.ProductVersion)).FirstOrDefault();
                response.ResponseCode = UpdateProductResponseCode.None;
                if (newest != null)
                {
                    response.ResponseCode = UpdateProductResponseCode.OK;
                    response.Name = newest.Name;
                    response.DownloadPath = newest.DownloadPath;
                    response.Description = newest.Description;
                    response.Version = newest.ProductVersion;
                }
            }
            return response;
        }

        private static Version ToVersion(UpdateVersion version)
        {
            return new Version(version.Major, version.Minor, version.Build, version.Revision);
        }

        //Summary:
        //      One entry of releases.json.
        private class Release : UpdateProductOffMaintenanceRequest
        {
            public string Name { get; set; }
            public string DownloadPath { get; set; }
            public string Description { get; set; }
        }
    }
}
