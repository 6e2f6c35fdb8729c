// Twitterサーバーのスタンドイン。TwitterClientが呼ぶ2つのAPIだけに、ベーシック認証つきでHttpListenerが答える。
// 使い方: TwitterStandIn.exe http://127.0.0.1:8080/ アカウント:パスワード [アカウント:パスワード ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;

namespace TwitterStandIn
{
    public static class Program
    {
        /// <summary>
        /// 受け取ったステータス("アカウント: テキスト")
        /// </summary>
        public static readonly List<string> Statuses = new List<string>();

        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                string user = "";
                try
                {
                    user = Encoding.ASCII.GetString(Convert.FromBase64String((request.Headers["Authorization"] ?? "").Replace("Basic ", "")));
                }
                catch (FormatException)
                {
                }
                int code = 200;
                string body = "<error>Not found</error>";
                string path = request.HttpMethod + " " + request.Url.AbsolutePath;
                if (!args.Skip(1).Contains(user))
                {
                    code = 401;
                    body = "<error>Could not authenticate you.</error>";
                }
                else if (path.EndsWith("GET /account/rate_limit_status.xml"))
                {
                    // Remaining hits are fixed at 150 in this stub, whereas Twitter counted down
                    // the calls left to the account.
                    body = "<hash><remaining-hits>150</remaining-hits></hash>";
                }
                else if (path.EndsWith("POST /statuses/update.xml"))
                {
                    string status = new StreamReader(request.InputStream).ReadToEnd().Split('&').Where(p => p.StartsWith("status="))
                        .Select(p => Uri.UnescapeDataString(p.Substring(7).Replace('+', ' '))).FirstOrDefault() ?? "";
                    if (status.Length == 0 || status.Length > 140)
                    {
                        code = 403;
                        body = "<error>Status is empty or over 140 characters.</error>";
                    }
                    else
                    {
                        lock (Program.Statuses)
                        {
                            // Repeated text is accepted and stored again here, whereas Twitter
                            // refused a status that duplicated the account's latest one.
                            Program.Statuses.Add(user.Split(':')[0] + ": " + status);
                            Console.WriteLine(Program.Statuses.Last());
                            body = "<status><id>" + Program.Statuses.Count + "</id><text>" + SecurityElement.Escape(status) + "</text></status>";
                        }
                    }
                }
                else
                {
                    code = 404;
                }
                byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + body);
                context.Response.StatusCode = code;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
