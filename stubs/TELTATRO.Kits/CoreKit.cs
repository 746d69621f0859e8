// STAND-IN: this file stands in for the maker's TELTATRO.CoreKit, which can't be had. It holds
// only the members that ActivationCommonKit calls, written from those callers, doing real work.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace TELTATRO.CoreKit
{
    //Summary:
    //      Names a resource, such as a key file, that other kits load.
    public interface IUrl
    {
        string LocalPath { get; }
    }

    //Summary:
    //      An IUrl over a path on the local file system.
    public class FileUrl : IUrl
    {
        private string mLocalPath;

        public string LocalPath
        {
            get
            {
                return mLocalPath;
            }
        }

        public FileUrl(string localPath)
        {
            mLocalPath = localPath;
        }
    }

    //Summary:
    //      A list of strings whose text form joins the items with commas.
    public class StringList : List<string>
    {
        public override string ToString()
        {
            return string.Join(",", this);
        }
    }

    public enum Brand
    {
        PulseClient,
        PulseManager,
        PulseServerClient,
        PulseServerManager
    }

    //Summary:
    //      Product codes of the brands; the codes are this stand-in's own.
    public static class Branding
    {
        public static string GetProductCodeForBrand(Brand brand)
        {
            switch (brand)
            {
                case Brand.PulseClient:
                    return "PLC";
                case Brand.PulseManager:
                    return "PLM";
                case Brand.PulseServerClient:
                    return "PSC";
                default:
                    return "PSM";
            }
        }
    }

    //Summary:
    //      Base class for bindable models.
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    //Summary:
    //      FIPS-approved passphrase cipher: AES-CBC with a PBKDF2-SHA256 key and a random salt and
    //      IV, given as base64 of salt, IV and cipher text.
    public static class StringCipher
    {
        private static readonly int smSaltLength = 16;
        private static readonly int smIterations = 10000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            return Encrypt(Aes.Create(), plainText, passPhrase);
        }

        /// <summary>
        /// Throws when the text is no base64 or the padding does not check out, as with most wrong
        /// passphrases.
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                int ivLength = aes.BlockSize / 8;
                aes.Key = DeriveKey(passPhrase, data.AsSpan(0, smSaltLength).ToArray(), aes.KeySize / 8);
                byte[] plain = aes.DecryptCbc(data.AsSpan(smSaltLength + ivLength), data.AsSpan(smSaltLength, ivLength));
                return Encoding.UTF8.GetString(plain);
            }
        }

        internal static string Encrypt(SymmetricAlgorithm algorithm, string plainText, string passPhrase)
        {
            using (algorithm)
            {
                byte[] salt = RandomNumberGenerator.GetBytes(smSaltLength);
                algorithm.Key = DeriveKey(passPhrase, salt, algorithm.KeySize / 8);
                algorithm.GenerateIV();
                byte[] cipher = algorithm.EncryptCbc(Encoding.UTF8.GetBytes(plainText), algorithm.IV);
                return Convert.ToBase64String([.. salt, .. algorithm.IV, .. cipher]);
            }
        }

        private static byte[] DeriveKey(string passPhrase, byte[] salt, int length)
        {
            return Rfc2898DeriveBytes.Pbkdf2(passPhrase, salt, smIterations, HashAlgorithmName.SHA256, length);
        }
    }

    //Summary:
    //      The same layout as StringCipher on single DES, which is not FIPS-approved; StringCipher
    //      cannot read what it writes.
    public static class StringCipherNonFips
    {
        public static string Encrypt(string plainText, string passPhrase)
        {
            return StringCipher.Encrypt(DES.Create(), plainText, passPhrase);
        }
    }

    //Summary:
    //      HttpClient calls to relative routes under a base path, through an optional proxy.
    public class RestWrapper : IDisposable
    {
        private string mPath;
        private HttpClient mClient;

        public RestWrapper(string path, WebProxy proxy = null)
        {
            mPath = path.EndsWith("/") == true ? path : path + "/";
            ReinitializeClient(proxy);
        }

        /// <summary>
        /// Starts a new HttpClient, so a disposed wrapper works again.
        /// </summary>
        public void ReinitializeClient(WebProxy proxy)
        {
            HttpClientHandler handler = new HttpClientHandler()
            {
                Proxy = proxy,
                UseProxy = proxy != null
            };
            mClient = new HttpClient(handler)
            {
                BaseAddress = new Uri(mPath)
            };
        }

        /// <summary>
        /// Gives the response body, or an empty string when the status is no success.
        /// </summary>
        public async Task<string> PostData(string route, HttpContent content)
        {
            return await ReadData(await mClient.PostAsync(route, content));
        }

        public async Task<string> GetData(string route)
        {
            return await ReadData(await mClient.GetAsync(route));
        }

        public async Task<bool> PostDataCheck(string route, HttpContent content)
        {
            using (HttpResponseMessage response = await mClient.PostAsync(route, content))
            {
                return response.IsSuccessStatusCode;
            }
        }

        public async Task<bool> PutDataCheck(string route, HttpContent content)
        {
            using (HttpResponseMessage response = await mClient.PutAsync(route, content))
            {
                return response.IsSuccessStatusCode;
            }
        }

        public void Dispose()
        {
            mClient.Dispose();
        }

        private static async Task<string> ReadData(HttpResponseMessage response)
        {
            using (response)
            {
                if (response.IsSuccessStatusCode == false)
                {
                    return string.Empty;
                }
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
