/*
 * Sends HTTP requests to a Twitter-style REST API, signing each with Basic authentication built
 * from the stored account and password. Both public calls get their request from CreateWebRequest,
 * which adds the form content type, the Authorization header and a ten-second timeout. CanConnect
 * sends a GET to the rate limit endpoint, while UpdateStatus form-encodes the text and POSTs it.
 * Each returns true only for an HTTP 200 reply and turns caught errors into false.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;

namespace Twitter
{
    public class TwitterClient
    {
        private string Acount_;
        private string Password_;

        public string Acount
        {
            get { return Acount_; }
            private set { Acount_ = value; }
        }


        public string Password {
            get { return Password_; }
            private set { Password_ = value;}
        }

        public string ClientName
        {

            get { return ClientName_; }
            private set { ClientName_ = value; }
        }
        /// <summary>
        /// Starts as an empty string and is set only by the three-argument constructor; no request
        /// shown here reads it.
        /// </summary>
        private String ClientName_ = "";

        /// <summary>
        /// APIのURL(appSettingsのTwitterApi、なければhttps://twitter.com/)
        /// </summary>
        private static string ApiRoot
        {
            // The fallback applies only when the key is absent, and relative paths are appended
            // directly, so a configured root needs its trailing slash.
            get { return ConfigurationManager.AppSettings["TwitterApi"] ?? "https://twitter.com/"; }
        }

        public TwitterClient(string acount, string password)
        {
            this.Acount = acount;
            this.Password = password;
        }



        public TwitterClient(string acount, string password, string clientName) : this(acount, password)
        {
            this.ClientName = clientName;
        }

        public bool CanConnect()
        {
            string url = TwitterClient.ApiRoot + "account/rate_limit_status.xml";
            WebRequest request = CreateWebRequest(url);
            request.Method = "GET";
            try
            {
                // GetResponse throws a WebException for non-success status codes, so those also
                // end in the catch and return false.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                HttpStatusCode status = response.StatusCode;
                response.Close();
                return HttpStatusCode.OK == status;
            }
            catch
            {
                return false;   // API呼び出しエラー
            }
        }

        /// <summary>
        /// Twitterステータス更新
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool UpdateStatus(string status)
        {
            byte[] param = CreatePostValue(status);

            string url = TwitterClient.ApiRoot + "statuses/update.xml";
            WebRequest request = CreateWebRequest(url);
            request.Method = "POST";
            // Must be set before GetRequestStream; the byte count is exact because the escaped
            // body is pure ASCII.
            request.ContentLength = param.Length;

            // POSTデータ書き込み
            try
            {
                using (System.IO.Stream reqStream = request.GetRequestStream())
                {
                    reqStream.Write(param, 0, param.Length);
                }
            }
            catch (Exception e)
            {
                System.Console.Write(e.Message);
                return false;   // リクエストストリーム 書き込みエラー
            }

            // responseの解析
            HttpWebResponse response = null;
            try
            {
                // The body was already written and its stream closed by the using block above;
                // finally closes the response whenever one was obtained.
                response = (HttpWebResponse)request.GetResponse();
                return HttpStatusCode.OK == response.StatusCode;
            }
            catch (WebException e)
            {
                System.Console.Write(e.Message);
                return false;   // レスポンス取得時のエラー
            }
            catch (Exception e)
            {
                System.Console.Write(e.Message);
                return false;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }


        private WebRequest CreateWebRequest(string uri)
        {
            WebRequest request = WebRequest.Create(uri);

            request.ContentType = "application/x-www-form-urlencoded";
            request.Headers.Add(CreateAuthString());
            request.Timeout = 1000 * 10;
            // This is a static, process-wide setting, so it also affects other requests in the
            // process.
            ServicePointManager.Expect100Continue = false;

            return request;
        }

        private string CreateAuthString()
        {
            // For account "a" and password "b", "a:b" encodes to "YTpi", giving the header
            // "Authorization: Basic YTpi".
            return "Authorization: Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(this.Acount + ":" + this.Password));
        }

        private byte[] CreatePostValue(string status)
        {
            // EscapeDataString percent-encodes spaces and non-ASCII characters, so ASCII loses
            // nothing; "a b" becomes "status=a%20b".
            return System.Text.Encoding.ASCII.GetBytes("status=" + Uri.EscapeDataString(status));
        }
    }
}
