/*
 * Builds and sends HTTP GET requests for the services and hands each raw reply back to the owning
 * service for parsing. A service calls Create, sets Command, Parameters, Sender and
 * IsSecureTransport, then awaits BeginRequestAsync. RESTTransport turns these settings into a URL,
 * downloads the body and passes it to EndRequest, which forwards the transport, the result and the
 * text to Service.ProcessResult. DebugMode is static, so it affects every request from any
 * transport.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace ElviRix.Service
{
    internal abstract class XLiveTransport
    {
        private static bool m_DebugMode;
        protected XLiveTransport(XLiveService service)
        {
            Service = service;
        }
        /// <summary>
        /// 通过参数构建XLiveTransport
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        public static XLiveTransport Create(XLiveService service)
        {
            if(service == null)
            {
                throw new NullReferenceException("XLiveService can not be null");
            }
            // Every transport created here is a RESTTransport; the abstract base holds only the
            // request settings and the hand-off to the service.
            return new RESTTransport(service);
        }
        protected string DomainName
        {
            get { return "api.playernet.example"; }
        }
        private Dictionary<string, string> m_Parameters = new Dictionary<string,string>();
        /// <summary>
        /// 获取或设置使用本XLiveTransport实例请求远程服务的对象。
        /// </summary>
        public IAsyncObject Sender { get; set; }
        /// <summary>
        /// 获取或设置本XLiveTransport调用的服务方法名。
        /// </summary>
        public string Command { get; set; }
        /// <summary>
        /// 获取将序列化并发送给远程服务的参数表。
        /// </summary>
        public IDictionary<string, string> Parameters { get { return m_Parameters; } }
        /// <summary>
        /// 获取或设置可供调用者自由使用的数据。本对象不解释此对象。
        /// </summary>
        public Object Tag { get; set; }

        /// <summary>
        /// 获取或设置用于与远程服务通讯的服务对象。
        /// </summary>
        public XLiveService Service { get; protected set; }
       
        /// <summary>
        /// 获取或设置一个值，该值指示是否对发送的参数进行加密。
        /// </summary>
        public Boolean IsEncrypt { get; set; }
        /// <summary>
        /// 获取或设置一个值，该值指示是否使用安全连接与远程服务通讯。
        /// </summary>
        public Boolean IsSecureTransport { get; set; }
        /// <summary>
        /// 是否使用DebugMode模式
        /// </summary>
        public static bool DebugMode 
        {
            get
            {
                return m_DebugMode;
            }
            set
            {
                m_DebugMode = value;
            }
        }  

        /// <summary>
        /// 构造一个符合REST协议的请求，启动连接远程服务的请求，并返回响应获取器。
        /// </summary>
        /// <returns>返回一个用于获取响应数据的获取器。</returns>
        public virtual async Task<ProcessResult> BeginRequestAsync()
        {
            return new ProcessResult();
        }

        /// <summary>
        /// 当客户端程序收到响应时由本XLiveTransport异步线程调用，传出收到的远程服务响应。
        /// 调用方可以接管此调用，修改相应后再传递给基类。
        /// 基类向Service传递服务解析响应以获取响应内容。
        /// </summary>
        /// <param name="Result">传出远程服务响应。</param>
        /// <param name="Text">传出客户端接收到的原始响应字符串。当网络通讯正常时Result与Text参数中必有一个不为空，
        /// 当发生网络错误时Result不为空。当请求超时时Text不为空，并且Result为空。</param>
        protected virtual ProcessResult EndRequest(ProcessResult Result, string Text)
        {
            // Result is passed by ref, so the service may replace it, and whatever it holds
            // afterwards is what the awaiting caller receives.
            Service.ProcessResult(this, ref Result, Text);
            return Result;
        }
    }

    internal class RESTTransport : XLiveTransport
    {
        public RESTTransport(XLiveService service)
            :base(service)
        {
        }

        /// <summary>
        /// 构造一个符合REST协议的请求，启动连接远程服务的请求，并返回响应获取器。
        /// </summary>
        /// <returns>返回一个用于获取响应数据的获取器。</returns>
        public override async Task<ProcessResult> BeginRequestAsync()
        {
            // The base call only creates an empty result, which is discarded.
            await base.BeginRequestAsync();
            string resultString = "";
            ProcessResult resultInfo = null;

            try
            {
                string url = BuildURL();

                var client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(url);

                // A non-success status throws HttpRequestException and is caught below like a
                // connection failure. resultInfo then carries the exception's HResult, its message
                // and the exception itself, and resultString stays empty.
                response.EnsureSuccessStatusCode();
                resultString = await response.Content.ReadAsStringAsync();
            }
            catch (HttpRequestException hre)
            {
                resultInfo = new ProcessResult();
                resultInfo.ErrorCode = hre.HResult;
                resultInfo.ErrorMessage = hre.Message;
                resultInfo.InnerException = hre;
            }
            catch(Exception)
            {
            }
            // After any other exception, resultInfo is null and resultString is empty; EndRequest
            // runs in every case.
            return EndRequest(resultInfo, resultString);
        }

        private string BuildURL()
        {
            StringBuilder sbuilder = new StringBuilder();
            sbuilder.Append(IsSecureTransport ? "https://" : "http://");
            sbuilder.Append(DomainName);
            sbuilder.Append("/");
            sbuilder.Append("method/");
            sbuilder.Append(Command);
            sbuilder.Append("?");
            
            foreach (KeyValuePair<string, string> kvp in Parameters)
            {
                // Keys and values are percent-escaped and null becomes empty, so the value a b is
                // sent as a%20b and a null value as key= with nothing after it.
                sbuilder.Append(Uri.EscapeDataString(kvp.Key == null ? "" : kvp.Key));
                sbuilder.Append("=");
                sbuilder.Append(Uri.EscapeDataString(kvp.Value == null ? "" : kvp.Value));
                sbuilder.Append("&");
            }

            if (DebugMode == true)
            {
                sbuilder.Append("IsDebug=true&");
            }
            // Any language other than English and SimplifiedChinese sends no Language pair.
            if (XLiveGameManager2.LanguageSetting == Language.English)
            {
                sbuilder.Append("Language=en&");
            }
            else if (XLiveGameManager2.LanguageSetting == Language.SimplifiedChinese)
            {
                sbuilder.Append("Language=zh-CN&");
            }
            // The ticks value changes between calls, so URLs built at different moments differ. It
            // also ends the query, so the trailing & of the earlier pairs is never the last
            // character.
            sbuilder.Append("_=");
            sbuilder.Append(DateTime.Now.Ticks.ToString());
            return sbuilder.ToString();
        }
    }
}
