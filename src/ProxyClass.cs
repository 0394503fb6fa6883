/*
 * Holds proxy settings in static properties and applies them process-wide through
 * WebRequest.DefaultWebProxy. SetProxy with arguments stores them and then applies. The
 * parameterless SetProxy applies whatever is stored, depending on IsProxy. TestProxy reports
 * whether a fixed page downloads through the current default proxy.
 */
using System;
using System.Text;
using System.Net;

namespace Belvotra.IxveLin.Update
{
    public class ProxyClass
    {
        private static string _userName;
        public static string ProxyUserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        private static string _url;
        public static string ProxyUrl
        {
            get { return _url; }
            set { _url = value; }
        }
        private static string _port;
        public static string ProxyPort
        {
            get { return _port; }
            set { _port = value; }
        }


        private static string _pwd;
        public static string ProxyPassword
        {
            get { return _pwd; }
            set { _pwd = value; }
        }


        private static bool _proxy;
        public static bool IsProxy
        {
            get { return _proxy; }
            set { _proxy = value; }
        }

        /// <summary>
        /// 设置代理
        /// </summary>
        /// <param name="url"></param>
        /// <param name="port"></param>
        /// <param name="name"></param>
        /// <param name="pwd"></param>
        public static void SetProxy(string url, string port, string name, string pwd)
        {
            ProxyUrl = url;
            ProxyPort = port;
            ProxyUserName = name;
            ProxyPassword = pwd;
            SetProxy();
        }

        /// <summary>
        /// 依根目前代理状态设置代理
        /// </summary>
        public static void SetProxy()
        {
            try
            {
                if (IsProxy)
                {
                    string proxyvalue = "";
                    if (!ProxyUrl.StartsWith("http://"))
                        proxyvalue = "http://";
                    proxyvalue += ProxyUrl + ":" + ProxyPort;
                    // true makes local addresses bypass the proxy.
                    WebRequest.DefaultWebProxy = new WebProxy(proxyvalue, true);
                    WebRequest.DefaultWebProxy.Credentials = new NetworkCredential { UserName = ProxyUserName, Password = ProxyPassword };
                }
                else
                {
                    // The default proxy is replaced only when it carries credentials, so a proxy
                    // without credentials is left in place.
                    if (WebRequest.DefaultWebProxy.Credentials != null)
                    {
                        // A WebProxy with no address sends requests directly.
                        WebRequest.DefaultWebProxy = new WebProxy();
                        WebRequest.DefaultWebProxy.Credentials = null;
                    }
                }
            }
            catch
            {
            
            }
        }

        /// <summary>
        /// 验证代理的物理有效性
        /// </summary>
        public static bool TestProxy()
        {
            // Any exception, whether network, proxy or authentication, yields false. Only a
            // completed download yields true.
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Proxy = WebRequest.DefaultWebProxy;
                    client.Encoding = Encoding.Default;
                    client.DownloadString("http://service.update.example/link.html");
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }



    }
}
