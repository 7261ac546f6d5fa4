/*
 * WebClient subclass whose requests carry no proxy and a timeout in milliseconds, 30000 unless a
 * value is passed to the constructor.
 */
using System;
using System.Net;

namespace jaltatro.Help.HttpHelper
{
    public class CustomWebClient : WebClient
    {
        private int timeout = 30000;
        public CustomWebClient() : base() { }
        public CustomWebClient(int timeout) : base()
        {
            this.timeout = timeout;
        }
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest w = base.GetWebRequest(uri);
            //设置代理为空
            w.Proxy = null;
            w.Timeout = timeout;
            return w;
        }
    }
}
