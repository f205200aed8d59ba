/*
 * Base class for the services: a shared command table routes each reply to the parser registered
 * under the transport's command name, and a helper reads a server Error element into a
 * ProcessResult.
 */
using System.Collections.Generic;
using System.Xml;

namespace ElviRix.Service
{
    internal class XLiveService
    {
        /// <summary>
        /// The table is static, so all service subclasses share it; registering the same command
        /// name twice throws ArgumentException.
        /// </summary>
        protected static Dictionary<string, ParseResultCommand> m_Command = new Dictionary<string, ParseResultCommand>();

        protected void RegisterCommand(string CommandName, ParseResultCommand Command)
        {
            m_Command.Add(CommandName, Command);
        }

        protected ParseResultCommand FindCommand(string CommandName)
        {
            ParseResultCommand p_cmd = null;
            m_Command.TryGetValue(CommandName, out p_cmd);
            return p_cmd;
        }

        /// <summary>
        /// A result already marked as a network error (1 to 767) is kept and parsing is skipped.
        /// Otherwise the registered parser's return value replaces result, and an unregistered
        /// command leaves result as passed.
        /// </summary>
        public virtual void ProcessResult(XLiveTransport transport,ref ProcessResult result, string Target)
        {
            if ( result != null && ErrorHandler.IsNetworkError(result.ErrorCode) )
            {
                return;
            }
            var command = FindCommand(transport.Command);
            if(command != null)
            {
                result = command(transport, Target);
            }
        }
        
        protected static void ErrorHandle(ProcessResult result, XmlReader reader)
        {
            // Reads to the end of the document, so callers can do nothing more with the reader
            // afterwards. Non-numeric ErrorCode text throws FormatException, which the calling
            // parser catches.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element 
                    && reader.Name == "ErrorCode" )
                {
                    if( reader.Read()
                        && reader.NodeType == XmlNodeType.Text )
                        result.ErrorCode = System.Convert.ToInt32(reader.Value);
                }
                else if (reader.NodeType == XmlNodeType.Element 
                    && reader.Name == "ErrorMessage" )
                {
                    if( reader.Read()
                        && reader.NodeType == XmlNodeType.Text )
                        result.ErrorMessage = reader.Value;
                }
                else if (reader.NodeType == XmlNodeType.Element 
                    && reader.Name == "Level" )
                {
                    if( reader.Read()
                        && reader.NodeType == XmlNodeType.Text )
                        result.Level = reader.Value;
                }

            }
        }
    }
}
