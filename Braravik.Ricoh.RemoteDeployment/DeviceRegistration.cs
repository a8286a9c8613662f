/*
 * Drives a device's web browser REST endpoints over one HttpClient to check for, add or remove a
 * "Braravik Cloud" shortcut and to post fixed browser settings. The constructor fixes the scheme,
 * host and Basic credentials for every later call, then fires one capability request. Each public
 * call blocks on its task's Result and turns a non-OK status into an Exception carrying the reason
 * phrase. The check, the registration and the removal all match the shortcut by the literal name
 * "Braravik Cloud".
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using Braravik.Ricoh.RemoteDeployment.Model;
using Newtonsoft.Json;
using System.Text;

namespace Braravik.Ricoh.RemoteDeployment
{
    public class DeviceRegistration
    {
        /// <summary>
        /// Shared by all calls, so any header added to its default headers goes on every request
        /// until it is removed.
        /// </summary>
        private readonly HttpClient _client;
        private readonly string _eccLogoBase64;
        private readonly string _registrationUrl;
        private readonly string _userName;
        private readonly string _password;

        public DeviceRegistration(string eccLogoBase64, string registrationUrl, string deviceBaseUrl, bool? useSsl, string userName, string password)
        {
            _eccLogoBase64 = eccLogoBase64;
            _registrationUrl = registrationUrl;
            _userName = userName;
            _password = password;

            HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = ServerCertificateCustomValidationCallback,
                SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13
            };
            // Only useSsl == true picks https; false and null both give http. deviceBaseUrl must
            // come without a scheme, since one is prefixed here.
            _client = new HttpClient(httpClientHandler) { BaseAddress = new Uri(useSsl==true ? "https://"+deviceBaseUrl : "http://"+deviceBaseUrl) };
            // Must follow the field assignments above, because GetAuthorizationCode reads
            // _userName and _password.
            _client.DefaultRequestHeaders.Add("Authorization", "Basic " + GetAuthorizationCode());
            // Runs one blocking request during construction, and its outcome is ignored.
            GetSettingAvailability();
        }

        private static bool ServerCertificateCustomValidationCallback(HttpRequestMessage request, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts the server certificate only when the default checks report no errors, so a
            // self-signed or mismatched device certificate fails the HTTPS connection.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        public bool CheckDeviceRegistrationStatus()
        {
            HttpResponseMessage responseMessage;
            try
            {
                // A null registration URL is sent as an empty url parameter. Escaping keeps
                // characters such as & or ? inside the value.
                responseMessage = _client.GetAsync("/rws/sop/webbrowsernx/shortcuts?url="+Uri.EscapeDataString(_registrationUrl ?? "")).Result;
            }
            catch (Exception e)
            {
                // Blocking on Result wraps failures in an AggregateException, so the inner chain
                // is flattened into the new message, one message per line.
                throw new Exception(GetAggregateExceptionMessage(e));
            }

            if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                return responseMessage.Content.ReadAsStringAsync().Result.Contains("Braravik Cloud");

            throw new Exception(responseMessage.ReasonPhrase);
        }

        private string GetAggregateExceptionMessage(Exception e)
        {
            Exception currentException = e;
            var result = new System.Text.StringBuilder();
            while (currentException != null)
            {
                result.AppendLine(currentException.Message);
                currentException = currentException.InnerException;
            }

            return result.ToString();
        }

        public void RegisterShortcut()
        {
            RegisterRequest requestContent = new RegisterRequest()
            {
                ShortcutText = "Braravik Cloud",
                EccUrl = _registrationUrl ?? "",
                Base64Image = _eccLogoBase64
            };

            var requestString = JsonConvert.SerializeObject(requestContent);
            var postContent = new StringContent(requestString, Encoding.UTF8, "application/json");

            // Unlike the status check, a transport failure here surfaces as the AggregateException
            // thrown by Result.
            var responseMessage = _client.PostAsync("rws/sop/webbrowsernx/shortcuts", postContent).Result;
            if (responseMessage.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception(responseMessage.ReasonPhrase);
            }
        }

        private string GetAuthorizationCode()
        {
            // For example, user "a" and password "b" give "a:b", which is bytes 61 3A 62 and
            // encodes as "YTpi".
            string dataToEncode = _userName + ":" + _password;
            byte[] bytesToEncode = Encoding.UTF8.GetBytes(dataToEncode);
            return Convert.ToBase64String(bytesToEncode);
        }

        public void DeregisterShortcut()
        {
            try
            {
                // The device treats this POST as a DELETE. While the header is present, every
                // request on the shared client carries it.
                _client.DefaultRequestHeaders.Add("X-HTTP-Method-Override", "DELETE");

                // Names the shortcut with the same value that RegisterShortcut sends in its name
                // field.
                var postContent = new StringContent("{\"name\":\"Braravik Cloud\"}", Encoding.UTF8, "application/json");
                var responseMessage = _client.PostAsync("rws/sop/webbrowsernx/shortcuts", postContent).Result;
                if (responseMessage.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception(responseMessage.ReasonPhrase);
                }
            }
            finally
            {
                // Runs on both success and failure, so later calls are not turned into deletes.
                _client.DefaultRequestHeaders.Remove("X-HTTP-Method-Override");
            }
        }

        public void SetBrowserSetting()
        {
            UpdateDeviceSettingRequest requestContent = new UpdateDeviceSettingRequest()
            {
                InitialPage = "https://login.printportal.example/Ricoh/Login",
                CheckSSLError = true,
                RestrictUsageForUsers = false,
                SaveCookie = true,
                SaveFormData = true,
                SavePasswords = false,
                StoreApplicationCache = true
            };

            var requestString = JsonConvert.SerializeObject(requestContent);

            var postContent = new StringContent(requestString, Encoding.UTF8, "application/json");

            var responseMessage = _client.PostAsync("rws/sop/webbrowsernx/settings", postContent).Result;
            if (responseMessage.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception(responseMessage.ReasonPhrase);
            }
        }

        private void GetSettingAvailability()
        {
            try
            {

                // The response is discarded and any failure is swallowed, so construction does not
                // fail here.
                _ = _client.GetAsync("/rws/sop/webbrowsernx/settings/capability?method=POST").Result;
            }
            catch { }
        }

    }
}
