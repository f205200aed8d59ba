/*
 * Fetches the current UTC time from the remote service and writes it into the TimeClient that
 * asked for it. GetUtcTimeAsync sends the Tools.UtcNow command with the client as Sender, and
 * ParseGetUtc, registered under that same command, reads the Sender back to store the time.
 */
using System;
using System.Xml.Linq;
using System.Threading.Tasks;

namespace ElviRix.Service
{
    /// <summary>
    /// 时间同步接口
    /// </summary>
    internal class TimeService : XLiveService
    {
        internal TimeService()
        {
            RegisterCommand("Tools.UtcNow", new ParseResultCommand(ParseGetUtc));
        }

        /// <summary>
        /// 获取协调世界时间
        /// </summary>
        public async Task<ProcessResult> GetUtcTimeAsync(TimeClient timeSync)
        {
            if (timeSync == null) throw new ArgumentNullException("timeSync");
            XLiveTransport trans = XLiveTransport.Create(this);
            trans.Sender = timeSync;
            trans.Command = "Tools.UtcNow";
            return await trans.BeginRequestAsync();
        }

        /// <summary>
        /// A null reply gives InvalidResultOfInput, and a sender that is not a TimeClient gives
        /// NullInput. An empty or malformed reply, or text that Convert.ToDateTime cannot read,
        /// gives SystemParsingFailed. On success the result is a fresh default ProcessResult.
        /// </summary>
        private ProcessResult ParseGetUtc(XLiveTransport Transport, Object Target)
        {
            ProcessResult result = new ProcessResult();
            String ResultText = Target as String;
            if (ResultText == null)
            {
                result = ErrorHandler.MakeErrorResult((int)ErrorCodeValue.InvalidResultOfInput);
            }
            else
            {
                TimeClient sync = Transport.Sender as TimeClient;
                if (sync == null)
                {
                    result = ErrorHandler.MakeErrorResult((int)ErrorCodeValue.NullInput);
                }
                else
                {
                    XElement dom = null;
                    try
                    {
                        dom = XElement.Parse(ResultText);
                        // An Error reply carries no time; the error branch below reads it.
                        if (dom.Name != "Error")
                        {
                            DateTime time = Convert.ToDateTime(dom.Value);
                            // The parsed ticks are kept and only Kind is set to Utc, so no
                            // time-zone conversion happens here.
                            sync.UTCTime = new DateTime(time.Ticks, DateTimeKind.Utc);
                        }
                    }
                    catch (Exception)
                    {
                        result = ErrorHandler.MakeErrorResult((int)ErrorCodeValue.SystemParsingFailed);
                        return result;
                    }

                    // Error replies copy the server's code, message and level. dom is non-null
                    // here because a parse failure has already returned.
                    if (dom.Name == "Error")
                    {
                        result.ErrorCode = Int32.Parse(dom.Element("ErrorCode").Value);
                        result.ErrorMessage = dom.Element("ErrorMessage").Value;
                        result.Level = dom.Element("Level").Value;
                    }
                }
            }

            return result;
        }
    }
}
