/*
 * Wraps each call to the activation server as a JSON request over one shared RestWrapper, built
 * from the base path and optional proxy given to the constructor. Each method fills a request
 * object and serializes it with Json.NET into UTF-16 content. It then posts or puts that content
 * to an "Activation/..." route and either deserializes the reply or returns the wrapper's success
 * flag. Only GetPulseUsers catches failures; every other method lets exceptions from the wrapper
 * or the deserializer reach the caller.
 */
using System;
using System.Threading.Tasks;
using TELTATRO.CoreKit;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net;

namespace TELTATRO.ActivationCommonKit
{
    //Summary:
    //      Client wrapper for communication with the activation server.
    public class ActivationClient : IDisposable
    {
        /// <summary>
        /// Kept only for the Path property; requests go through mClient, which was built from the
        /// same value.
        /// </summary>
        private string mPath;
        /// <summary>
        /// The single RestWrapper that every request goes through; it is created in the constructor
        /// and released in Dispose.
        /// </summary>
        private RestWrapper mClient;

        public string Path
        {
            get
            {
                return mPath;
            }
        }

        public ActivationClient(string path, WebProxy proxy = null)
        {
            mPath = path;
            // The path and proxy go to RestWrapper together, and each method below hands it a
            // route string such as "Activation/activateProduct"; a null proxy is passed on
            // unchanged.
            mClient = new RestWrapper(path, proxy);
        }

        /// <summary>
        /// Releases the wrapper if one exists; mClient is not cleared, so the object should not be
        /// used for requests afterwards.
        /// </summary>
        public void Dispose()
        {
            if (mClient != null)
            {
                mClient.Dispose();
            }
        }

        public void ReinitializeClient(WebProxy proxy = null)
        {
            if (mClient != null)
            {
                mClient.Dispose();
            }
            mClient.ReinitializeClient(proxy);
        }

        /// <summary>
        /// Sends a full activation request with ValidateActivation false and the caller's
        /// requestVersion as given; ActivationCode.CurrentActivationRequestVersion holds the
        /// current value, 3. The reply body is read by Json.NET as an AppActivation.
        /// </summary>
        public async Task<AppActivation> ActivateProduct(string licenseKey, string productCode, UpdateVersion version, string machineID, string machineName, string machineDomain, string emailAddress, string userFirstName, string userLastName, string ipAddress, int requestVersion)
        {
            ActivateProductRequest data = new ActivateProductRequest()
            {
                LicenseKey = licenseKey,
                ProductCode = productCode,
                Version = version,
                MachineID = machineID,
                MachineName = machineName,
                MachineDomain = machineDomain,
                EmailAddress = emailAddress,
                UserFirstName = userFirstName,
                UserLastName = userLastName,
                IpAddress = ipAddress,
                ValidateActivation = false,
                RequestVersion = requestVersion
            };
            // Encoding.Unicode is UTF-16, so the body and the charset in its content type are
            // UTF-16 rather than UTF-8; every request in this class is encoded the same way.
            HttpContent content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.Unicode, "application/json");
            string resultString = await mClient.PostData("Activation/activateProduct", content);
            var activation = JsonConvert.DeserializeObject<AppActivation>(resultString);
            return activation;
        }

        /// <summary>
        /// The result is the bool the wrapper reports for the PUT, not a parsed reply body; version
        /// is sent as separate major and minor numbers rather than an UpdateVersion.
        /// </summary>
        public async Task<bool> ReleaseProductActivation(string licenseKey, string productCode, string machineID, string machineDomain, int majorVersion, int minorVersion)
        {
            ReleaseProductActivationRequest data = new ReleaseProductActivationRequest()
            {
                LicenseKey = licenseKey,
                ProductCode = productCode,
                MajorVersion = majorVersion,
                MinorVersion = minorVersion,
                MachineID = machineID,
                MachineDomain = machineDomain
            };
            HttpContent content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.Unicode, "application/json");
            var success = await mClient.PutDataCheck("Activation/releaseProductActivation", content);
            return success;
        }

        /// <summary>
        /// Same request type as ActivateProduct, but ValidateActivation is true and the request
        /// goes to the validate route; RequestVersion is not set, so it carries the request type's
        /// default.
        /// </summary>
        public async Task<AppActivation> ValidateActivation(string licenseKey, string productCode, UpdateVersion version, string machineID, string machineName, string machineDomain, string emailAddress, string userFirstName, string userLastName, string ipAddress)
        {
            ActivateProductRequest data = new ActivateProductRequest()
            {
                LicenseKey = licenseKey,
                ProductCode = productCode,
                Version = version,
                MachineID = machineID,
                MachineName = machineName,
                MachineDomain = machineDomain,
                EmailAddress = emailAddress,
                UserFirstName = userFirstName,
                UserLastName = userLastName,
                IpAddress = ipAddress,
                ValidateActivation = true
            };
            HttpContent content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.Unicode, "application/json");
            string resultString = await mClient.PostData("Activation/validateActivation", content);
            var activation = JsonConvert.DeserializeObject<AppActivation>(resultString);
            return activation;
        }

        public async Task<CanProductActivateResponseTypes> CanActivateProduct(string licenseKey, string productCode, int majorVersion, int minorVersion)
        {
            CanProductActivateRequest data = new CanProductActivateRequest()
            {
                LicenseKey = licenseKey,
                ProductCode = productCode,
                MajorVersion = majorVersion,
                MinorVersion = minorVersion
            };
            HttpContent content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.Unicode, "application/json");
            string resultString = await mClient.PostData("Activation/canActivateProduct", content);
            // The reply body is read by Json.NET as a CanProductActivateResponseTypes value rather
            // than an object.
            var result = JsonConvert.DeserializeObject<CanProductActivateResponseTypes>(resultString);
            return result;
        }

        /// <summary>
        /// ReleaseSession, SessionPing and ValidateActiveSession take the same key, product,
        /// version and machine fields plus a sessionID.
        /// </summary>
        public async Task<SessionResponse> RequestSession(string licenseKey, string productCode, int majorVersion, int minorVersion, string machineID)
        {
            CreateSessionRequest request = new CreateSessionRequest()
            {
                LicenseKey = licenseKey,
                ProductCode = productCode,
                MajorVersion = majorVersion,
                MinorVersion = minorVersion,
                MachineID = machineID
            };
            HttpContent content = new StringContent(JsonConvert.SerializeObject(request), System.Text.Encoding.Unicode, "application/json");
            string resultString = await mClient.PostData("Activation/requestSession", content);
            var data = JsonConvert.DeserializeObject<SessionResponse>(resultString);
            return data;
        }

        public async Task<bool> ReleaseSession(string licenseKey, string productCode, int majorVersion, int minorVersion, string machineID, int sessionID)
        {
            var request = new ReleaseSessionRequest()
            {
                LicenseKey = licenseKey,
                ProductCode = productCode,
                MajorVersion = majorVersion,
                MinorVersion = minorVersion,
                MachineID = machineID,
                SessionID = sessionID
            };
            HttpContent content = new StringContent(JsonConvert.SerializeObject(request), System.Text.Encoding.Unicode, "application/json");
            // Uses PUT, and returns only the success flag from the wrapper.
            var success = await mClient.PutDataCheck("Activation/releaseSession", content);
            return success;
        }

        /// <summary>
        /// Sends the same fields as ReleaseSession, with PUT, to the ping route.
        /// </summary>
        public async Task<bool> SessionPing(string licenseKey, string productCode, int majorVersion, int minorVersion, string machineID, int sessionID)
        {
            var request = new SessionPingRequest()
            {
                LicenseKey = licenseKey,
                ProductCode = productCode,
                MajorVersion = majorVersion,
                MinorVersion = minorVersion,
                MachineID = machineID,
                SessionID = sessionID
            };
            HttpContent content = new StringContent(JsonConvert.SerializeObject(request), System.Text.Encoding.Unicode, "application/json");
            var success = await mClient.PutDataCheck("Activation/sessionPing", content);
            return success;
        }

        public async Task<bool> ValidateActiveSession(string licenseKey, string productCode, int majorVersion, int minorVersion, string machineID, int sessionID)
        {
            var request = new ValidateActiveSessionRequest()
            {
                LicenseKey = licenseKey,
                ProductCode = productCode,
                MajorVersion = majorVersion,
                MinorVersion = minorVersion,
                MachineID = machineID,
                SessionID = sessionID
            };
            HttpContent content = new StringContent(JsonConvert.SerializeObject(request), System.Text.Encoding.Unicode, "application/json");
            // Unlike the other session calls this uses POST with a check, and only the success
            // flag comes back.
            var success = await mClient.PostDataCheck("Activation/validateActiveSession", content);
            return success;
        }

        //Summary:
        //      Register a user for communications with unique identifying
        //      information regarding an instance of the product.
        public async Task<bool> RegisterUser(string licenseKey, string productCode, int majorVersion, int minorVersion, string title, string firstName, string lastName, string middleInitial, string emailAddress, string address1, string address2, string city, string state, string zipCode, string country, string company, string phoneNumber)
        {
            RegisterUserRequest data = new RegisterUserRequest()
            {
                LicenseKey = licenseKey,
                ProductCode = productCode,
                MajorVersion = majorVersion,
                MinorVersion = minorVersion,
                Title = title,
                FirstName = firstName,
                LastName = lastName,
                MiddleInitial = middleInitial,
                EmailAddress =  emailAddress,
                Address1 = address1,
                Address2 = address2,
                City = city,
                State = state,
                ZipCode = zipCode,
                Country = country,
                Company = company,
                PhoneNumber = phoneNumber
            };
            HttpContent content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.Unicode, "application/json");
            // Nothing from the reply body is read; the caller learns only whether the wrapper
            // reported success.
            var success = await mClient.PostDataCheck("Activation/registerUser", content);
            return success;
        }

        /// <summary>
        /// Uses GET with the key and product code placed straight into the path, e.g. key K and
        /// product P give "Activation/getPulseUsers/K/P"; the values are not escaped here.
        /// </summary>
        public async Task<PulseUserActivations> GetPulseUsers(string licenseKey, string productCode)
        {
            try
            {
                string resultString = await mClient.GetData(string.Format("Activation/getPulseUsers/{0}/{1}", licenseKey, productCode));
                var users = JsonConvert.DeserializeObject<PulseUserActivations>(resultString);
                return users;
            }
            catch (Exception error)
            {
                // A failed request or parse is printed and then turns into a null result, so
                // callers must check for null.
                HandleException(error);
            }
            // Reached only after an exception, because a successful call returns from inside the
            // try.
            return null;
        }

        /// <summary>
        /// Posts just the license key and reads the reply as an AppActivation, the same type that
        /// ActivateProduct returns.
        /// </summary>
        public async Task<AppActivation> IsPulseKeyValid(string licenseKey)
        {
            var data = new ValidateFeedbackServiceKeyRequest()
            {
                LicenseKey = licenseKey
            };
            HttpContent content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.Unicode, "application/json");
            string resultString = await mClient.PostData("Activation/validatePulseActivation", content);
            var activation = JsonConvert.DeserializeObject<AppActivation>(resultString);
            return activation;
        }

        /// <summary>
        /// Writes the full exception text, stack trace included, to standard output and does not
        /// rethrow.
        /// </summary>
        protected void HandleException(Exception error)
        {
            System.Console.WriteLine(error.ToString());
        }
    }
}
