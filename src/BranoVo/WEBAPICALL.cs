/*
 * Sends an HTTP POST and reports the outcome through a bool result plus ref strings for the body,
 * a status and an error message. On each call, ExecutePostURL reads proxy credentials and a
 * version string from the settings file, sets TLS 1.2 and the certificate callback process-wide,
 * then writes the body and reads the reply. When the server answers with an error body, that body
 * is parsed as JSON into WEBAPIExecptionClass, and its status and first error description are
 * copied back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using FileBrowser.cs;
using System.Net.Security;

namespace BranoVo
{
    class WEBAPICALL
    {

        /// <summary>
        /// Prefix of the User-Agent header; the version string is appended to it on every request.
        /// </summary>
        private string AGENT = "CalvaBex Windows:";
        /// <summary>
        /// Timeout in milliseconds (12000 is 12 seconds); the constructor replaces it with the
        /// caller's value.
        /// </summary>
        public int HTTPTimeOut = 12000;

        /// <summary>
        /// The Version is a attribute of product version that hold the current run version information.
        /// </summary>
        public string Version = App.ProductVersion;

        public WEBAPICALL(int timeout)
        {
            this.HTTPTimeOut = timeout;
        }

        /// <summary>
        /// Returns true only when a 200 OK body was read into response. On failure it returns
        /// false, and the status and error refs are set only on some paths, so otherwise they keep
        /// whatever the caller passed in.
        /// </summary>
        public bool ExecutePostURL(string url, string postData, string contenttype, ref string response, ref string webAPIExecptionStatus, ref string webAPIExecptionError)
        {
            bool json = false;
            try
            {
                string Proxy_Uname = string.Empty;
                string Proxy_password = string.Empty;
                // Both credentials stay empty unless the proxy type setting is 1 or 2.
                GetProxyCredentials(ref Proxy_Uname, ref Proxy_password);

                IniFile MyIni = new IniFile("JALVERASettings.ini");
                // Replaces the App.ProductVersion value set at construction, so the User-Agent
                // carries the version from the settings file.
                this.Version = MyIni.Read("ProductVersion", "General Settings");

                // ServicePointManager settings apply to the whole process, so they also affect
                // other requests made after this call.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;


                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = this.HTTPTimeOut;
                request.Method = "POST";

                // Keeps the request's default proxy and attaches the credentials to it, which are
                // empty strings when no proxy type is configured.
                var proxy = request.Proxy;
                request.Proxy = proxy;
                proxy.Credentials = new NetworkCredential(Proxy_Uname, Proxy_password);

                // Encoding.ASCII replaces non-ASCII characters with '?'. ContentLength must equal
                // this byte count and be set before the request stream is opened.
                byte[] postBytes = Encoding.ASCII.GetBytes(postData);

                request.ContentType = contenttype;
                request.ContentLength = postBytes.Length;
                request.UserAgent = AGENT + this.Version;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(postBytes, 0, postBytes.Length);
                }

                using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                {
                    // GetResponse throws a WebException for 4xx and 5xx replies, so this else
                    // branch is reached only for other non-200 statuses, such as 204.
                    if (webResponse != null && webResponse.StatusCode == HttpStatusCode.OK)
                    {
                        var dataStream = new StreamReader(webResponse.GetResponseStream());
                        response = dataStream.ReadToEnd();
                        RPCFTLog.WriteLogFile("ExecutePostURL response : " + response);
                        json = true;
                        webResponse.Close();
                        dataStream.Close();
                    }
                    else
                    {
                        webAPIExecptionStatus = "NO INTERNET";
                        RPCFTLog.WriteLogFile("ExecutePostURL webAPIExecption 1 : " + webAPIExecptionStatus);

                    }

                }


            }
            catch (WebException webex)
            {
                RPCFTLog.WriteLogFile("ExecutePostURL WebException");

                try
                {
                    if (webex != null)
                    {
                        RPCFTLog.WriteLogFile("ExecutePostURL WebException : " + webex.ToString());

                        // No response object means the server never answered (DNS failure, refused
                        // connection, timeout), so only the exception message is available.
                        if (webex.Response == null)
                        {
                            webAPIExecptionStatus = "NO INTERNET";
                            webAPIExecptionError = webex.Message;
                            return json;
                        }

                        using (Stream stream1 = webex.Response.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(stream1))
                            {
                                string webAPIExecption = sr.ReadToEnd();

                                RPCFTLog.WriteLogFile("ExecutePostURL webAPIExecption 2 : " + webAPIExecption);

                                WEBAPIExecptionClass webapi1 = null;
                                try
                                {
                                    // An unparseable body is ignored, so webapi1 stays null and
                                    // the status and error refs keep their prior values.
                                    webapi1 = JsonConvert.DeserializeObject<WEBAPIExecptionClass>(webAPIExecption);
                                }
                                catch (Exception)
                                {

                                }

                                if (webapi1 != null)
                                {
                                    webAPIExecptionStatus = webapi1.status;
                                    // Only the first error is kept; a body of
                                    // {"status":"FAILED","errors":[{"description":"x"}]} yields
                                    // status FAILED and error x.
                                    if (webapi1.errors != null && webapi1.errors.Count > 0)
                                    {
                                        webAPIExecptionError = webapi1.errors[0].description;
                                    }
                                }

                            }


                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception @ ExecutePostURL 2 " + ex.ToString());
                }


            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ ExecutePostURL " + ex.ToString());

            }
            // Reached with false after any caught exception, and with true only after the OK
            // branch.
            return json;
        }

        /// <summary>
        /// This function is used to get the proxy credentials.
        /// </summary>
        /// <param name="Proxy_Uname">The Proxy_Uname is a variable of reference type string that hold the parameter values.</param>
        /// <param name="Proxy_password">The Proxy_password is a variable of reference type string that hold the proxy password.</param>
        private void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            // Proxy type values other than 1 and 2 leave both refs as the caller passed them.
            IniFile MyIni = new IniFile("JALVERASettings.ini");

            string Proxytype = MyIni.Read("proxytype", "Proxy Settings");
            if ((Proxytype == "1") || (Proxytype == "2"))
            {
                Proxy_Uname = MyIni.Read("username", "Proxy Settings");
                Proxy_password = MyIni.Read("password", "Proxy Settings");
            }
        }

        //Function to validate the certificate
        public bool ValidateServerCertificate(
              object sender,
              X509Certificate certificate,
              X509Chain chain,
              SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                // Any chain, name or availability error rejects the connection, which makes
                // GetResponse throw a WebException.
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    return true;
                }
                else
                {
                    RPCFTLog.WriteLogFile("Certificate validation error - JALVERAWebC");
                    return false;
                }

            }
            catch (Exception)
            {
            }
            // Reached only if the try block throws.
            return false;

        }

    }

    /// <summary>
    /// Shape of the JSON error body. Json.NET matches these property names to JSON keys
    /// case-insensitively by default; code and errorsCount are filled but not read here.
    /// </summary>
    public class WEBAPIExecptionClass
    {
        public WEBAPIExecptionClass()
        {
        }
        public string status
        {
            get;
            set;
        }
        public int code
        {
            get;
            set;
        }
        public int errorsCount
        {
            get;
            set;
        }

        public List<WebAPIExecptionError> errors
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Only the description of each error entry is mapped.
    /// </summary>
    public class WebAPIExecptionError
    {
        public string description
        {
            get;
            set;
        }
       
    }
}
