using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using ImageTrim.Core;

namespace ImageDiagnostics
{
    /// <summary>
    /// Talks to the licence service at AppConfig.LicenseServerUrl, or at DefaultServerUrl when that
    /// is not set. Each call is one POST of {"action", "key", "fingerprint", "email"} as JSON; a reply
    /// with a success status is JSON {"licensed", "activated", "expires", "plan"}, and a reply with an
    /// error status carries the reason as its body. Never throws.
    /// </summary>
    public static class LicenseClient
    {
        public const string DefaultServerUrl = "https://tools.example/imagetrim/api/license";
        const int TimeoutMilliseconds = 15000;

        public static ApiResponse ActivateLicense(AppConfig config, string key, string fingerprint, string email)
        {
            return Send(config, "activate", key, fingerprint, email);
        }

        /// <summary>
        /// Releases the licence from this machine.
        /// </summary>
        public static ApiResponse RenewLicense(AppConfig config, string key, string fingerprint, string email)
        {
            return Send(config, "release", key, fingerprint, email);
        }

        public static ApiResponse CheckLicense(AppConfig config, string key, string fingerprint)
        {
            return Send(config, "check", key, fingerprint, null);
        }

        static ApiResponse Send(AppConfig config, string action, string key, string fingerprint, string email)
        {
            ApiResponse response = new ApiResponse();
            try
            {
                string url = string.IsNullOrWhiteSpace(config.LicenseServerUrl) ? DefaultServerUrl : config.LicenseServerUrl.Trim();
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                byte[] payload = Encoding.UTF8.GetBytes(serializer.Serialize(new Dictionary<string, string>
                {
                    { "action", action }, { "key", key }, { "fingerprint", fingerprint }, { "email", email }
                }));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = TimeoutMilliseconds;
                request.ReadWriteTimeout = TimeoutMilliseconds;
                using (Stream body = request.GetRequestStream()) body.Write(payload, 0, payload.Length);
                HttpWebResponse reply;
                // An error status still brings the service's answer, which the caller shows.
                try { reply = (HttpWebResponse)request.GetResponse(); }
                catch (WebException ex) when (ex.Response is HttpWebResponse) { reply = (HttpWebResponse)ex.Response; }
                using (reply)
                using (StreamReader reader = new StreamReader(reply.GetResponseStream(), Encoding.UTF8))
                {
                    response.ResponseBody = reader.ReadToEnd();
                    if ((int)reply.StatusCode >= 300) return response;
                }
                // A success status without a JSON object is an unreadable answer.
                Dictionary<string, object> fields = serializer.DeserializeObject(response.ResponseBody) as Dictionary<string, object>;
                if (fields == null)
                {
                    response.IsFailed = true;
                    return response;
                }
                response.IsSuccess = true;
                response.IsLicensed = Flag(fields, "licensed");
                response.IsActivated = Flag(fields, "activated");
                response.ErrorMessage = Text(fields, "expires");
                response.LicenseKey = Text(fields, "plan");
            }
            catch (Exception ex)
            {
                ErrorLog.Write("License " + action + " failed", ex);
                response.IsFailed = true;
            }
            return response;
        }

        static bool Flag(Dictionary<string, object> fields, string name)
        {
            object value;
            return fields.TryGetValue(name, out value) && value is bool && (bool)value;
        }

        static string Text(Dictionary<string, object> fields, string name)
        {
            object value;
            return fields.TryGetValue(name, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }
    }
}
