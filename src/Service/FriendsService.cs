/*
 * Sends follow, unfollow and follow-query requests for a player to the XLive service and turns
 * each XML reply into a ProcessResult. The constructor binds all three command names to one
 * parser, ParseFollowMethod. Each async method builds a transport that carries the current
 * player's ticket and the target's ID, marks it for secure transport without encryption, and
 * stores the target player in the transport's Tag. The parser reads Sender and Tag back from the
 * transport it is given, so it depends on the values the request methods placed there.
 */
using System;
using System.Threading.Tasks;
using System.Xml;

namespace ElviRix.Service
{
    class FriendsService : XLiveService
    {
        /// <summary>
        /// All three commands share one parser because each reply is read the same way: an Error
        /// element, or a Follow element with a FollowStates attribute.
        /// </summary>
        protected internal FriendsService()
        {
            RegisterCommand("Friends.AddFollow", new ParseResultCommand(ParseFollowMethod));
            RegisterCommand("Friends.RemoveFollow", new ParseResultCommand(ParseFollowMethod));
            RegisterCommand("Friends.ShowFollow", new ParseResultCommand(ParseFollowMethod));
        }

        /// <summary>
        /// The object set as Tag here is the one whose FollowState the parser sets and returns as
        /// the result's Tag.
        /// </summary>
        public async Task<ProcessResult> AddFollowAsync(OnlinePlayer3 CurrentPlayer, IPlayer FollowPlayer)
        {
            XLiveTransport Transport = XLiveTransport.Create(this);
            Transport.Sender = CurrentPlayer;
            Transport.Command = "Friends.AddFollow";
            Transport.Parameters.Add("Player_Ticket", CurrentPlayer.PlayerTicket);
            Transport.Parameters.Add("Player_ID", FollowPlayer.ID);
            Transport.Tag = FollowPlayer;
            Transport.IsSecureTransport = true;
            Transport.IsEncrypt = false;
            return await Transport.BeginRequestAsync();
        }

        /// <summary>
        /// Same request shape as AddFollowAsync; only the command name differs.
        /// </summary>
        public async Task<ProcessResult> RemoveFollowAsync(OnlinePlayer3 CurrentPlayer, IPlayer FollowPlayer)
        {
            XLiveTransport Transport = XLiveTransport.Create(this);
            Transport.Sender = CurrentPlayer;
            Transport.Command = "Friends.RemoveFollow";
            Transport.Parameters.Add("Player_Ticket", CurrentPlayer.PlayerTicket);
            Transport.Parameters.Add("Player_ID", FollowPlayer.ID);
            Transport.Tag = FollowPlayer;
            Transport.IsSecureTransport = true;
            Transport.IsEncrypt = false;
            return await Transport.BeginRequestAsync();
        }

        /// <summary>
        /// Same request shape as AddFollowAsync; only the command name differs.
        /// </summary>
        public async Task<ProcessResult> ShowFollowAsync(OnlinePlayer3 CurrentPlayer, IPlayer FollowPlayer)
        {
            XLiveTransport Transport = XLiveTransport.Create(this);
            Transport.Sender = CurrentPlayer;
            Transport.Command = "Friends.ShowFollow";
            Transport.Parameters.Add("Player_Ticket", CurrentPlayer.PlayerTicket);
            Transport.Parameters.Add("Player_ID", FollowPlayer.ID);
            Transport.Tag = FollowPlayer;
            Transport.IsSecureTransport = true;
            Transport.IsEncrypt = false;
            return await Transport.BeginRequestAsync();
        }

        private ProcessResult ParseFollowMethod(XLiveTransport Transport, object Target)
        {
            ProcessResult ParseInfo = new ProcessResult();
            // Target must be the reply body as a string; any other type, or null, gives
            // XML_FORMAT_ERROR before the transport is examined.
            string XmlResponse = Target as string;
            if (XmlResponse == null)
            {
                ParseInfo = ErrorHandler.MakeErrorResult(ErrorHandler.XML_FORMAT_ERROR);
                return ParseInfo;
            }
            // Sender must be an OnlinePlayer3; otherwise the parse fails without reading any XML.
            OnlinePlayer3 Sender = Transport.Sender as OnlinePlayer3;
            if (Sender == null)
            {
                ParseInfo = ErrorHandler.MakeErrorResult(ErrorHandler.NEWS_CAN_NOT_GET_PLAYER);
                return ParseInfo;
            }
            IPlayer FollowedPlayer = null;
            if (Transport.Tag != null)
            {
                FollowedPlayer = Transport.Tag as IPlayer;
            }
            System.IO.StringReader srd = new System.IO.StringReader(XmlResponse);
            XmlReader xmlResult = XmlReader.Create(srd);
            InternalFollowState? FollowState = null;
            try
            {
                // Only element nodes matter: Friends is a wrapper that is skipped, an Error
                // element ends parsing at once, and if several Follow elements appear the last
                // valid one wins.
                while (xmlResult.Read() )
                {
                    if (xmlResult.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if (xmlResult.Name == "Error")
                    {
                        XLiveService.ErrorHandle(ParseInfo, xmlResult);
                        return ParseInfo;
                    }
                    else if (xmlResult.Name == "Friends" )
                    {
                        continue;
                    }
                    else if (xmlResult.Name == "Follow")
                    {
                        // Convert.ToInt32 returns 0 for a null string, so a Follow element without
                        // FollowStates is read as state 0. Non-numeric text throws
                        // FormatException, and a number beyond the Int32 range throws
                        // OverflowException, which falls to the general catch.
                        string strFollowStates = xmlResult.GetAttribute("FollowStates");
                        int FollowStatesValue = Convert.ToInt32(strFollowStates);
                        // Only 0 to 3 are accepted; for example "2" becomes state 2, while "4" or
                        // "-1" gives PLAYER_STATUS_IS_INVALID.
                        if (FollowStatesValue < 0 || FollowStatesValue >= 4)
                        {
                            ParseInfo = ErrorHandler.MakeErrorResult(ErrorHandler.PLAYER_STATUS_IS_INVALID);
                            return ParseInfo;
                        }
                        FollowState = (InternalFollowState)FollowStatesValue;
                    }
                }
            }
            catch (XmlException xmlE)
            {
                // Parse exceptions replace ParseInfo with an error result but do not return, so
                // control still reaches the final check below.
                ParseInfo = ErrorHandler.MakeErrorResult(ErrorHandler.XML_DOCUMENT_ERROR);
                ParseInfo.ErrorMessage = xmlE.Message;
                ParseInfo.InnerException = xmlE;
            }
            catch (FormatException formatE)
            {
                ParseInfo = ErrorHandler.MakeErrorResult(ErrorHandler.FORMAT_ERROR);
                ParseInfo.ErrorMessage = formatE.Message;
                ParseInfo.InnerException = formatE;
            }
            catch (Exception ex)
            {
                ParseInfo = ErrorHandler.MakeErrorResult(ErrorHandler.NORMAL_ERROR);
                ParseInfo.ErrorMessage = ex.Message;
                ParseInfo.InnerException = ex;
            }

            // With no Follow element, or an error after it, the result carries no Tag and the
            // player is left unchanged.
            if (FollowState.HasValue == true && ParseInfo.ReturnValue)
            {
                FollowedPlayer.FollowState = FollowState.Value;
                ParseInfo.Tag = FollowedPlayer;
            }
            return ParseInfo;
        }

    }
}
