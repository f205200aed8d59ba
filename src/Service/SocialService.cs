/*
 * Requests the list of social-network providers and the outcome of a social login from the remote
 * service, then parses the XML replies into session and player state. Each public method fills an
 * XLiveTransport with a command name and parameters and awaits it. The constructor registers a
 * parser under each of those same command strings, and that parser reads the transport's Sender
 * back to find which session or player to update. Provider replies replace the session's provider
 * cache and the current player's contracts. Login replies update the session, the player and a
 * token kept in local settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Threading.Tasks;
using Windows.Storage;

namespace ElviRix.Service
{
    /// <summary>
    /// 社交账户接口。
    /// </summary>
    internal class SocialService : XLiveService
    {
        internal SocialService()
        {
            // Each command string here reappears as the Command of the matching request method
            // below; both sides must be renamed together.
            RegisterCommand("SNS.GetAvailableProviders", new ParseResultCommand(ParseXMLGetProviders));
            RegisterCommand("SNS.GetLoginResult", new ParseResultCommand(ParseXMLGetSocialLoginResult));
        }

        /// <summary>
        /// 获取所有可用的社交账户绑定链接
        /// </summary>
        /// <param name="session"> 关联对象 </param>
        public async Task<ProcessResult> GetSocialProvidersAsync(OpenXGame session)
        {
            XLiveTransport trans = XLiveTransport.Create(this);
            trans.Sender = session;
            trans.Command = "SNS.GetAvailableProviders";
            trans.IsSecureTransport = true;
            trans.Parameters.Add("Game_session", session.ID);
            // Only non-anonymous players send a MemberId, which matches the parser: it builds
            // contracts only for a current player that is not anonymous.
            if(session.CurrentPlayer.Type != PrivacyLevel.Anonymous)
            {
                trans.Parameters.Add("MemberId", session.CurrentPlayer.ID);
            }
            
            // Set before the request; the parser registered in the constructor sets the Succeed or
            // Failed state when the reply is parsed.
            session.SetSocialProvidersStatus(RequestState.IsRequesting);
            return await trans.BeginRequestAsync();
        }
     
        /// <summary>
        /// 检查登录结果
        /// </summary>
        /// <param name="player"> 关联对象 </param>
        /// <param name="loginToken"> token </param>
        public async Task<ProcessResult> GetSocialLoginResultAsync(OnlinePlayer3 player, string loginToken)
        {
            // Both the player and its session are required, because the session's ID and anonymous
            // ID go into the request and the parser writes session state back through
            // player.CurrentSession.
            if (player == null) throw new ArgumentException("player");
            if (player.CurrentSession == null) throw new ArgumentException("invalid player");
            XLiveTransport trans = XLiveTransport.Create(this);
            // The login parser casts Sender to OnlinePlayer3, so the player, not the session, has
            // to be the sender here.
            trans.Sender = player;
            trans.Command = "SNS.GetLoginResult";
            trans.IsSecureTransport = true;
            trans.Parameters.Add("Game_Session", player.CurrentSession.ID);
            trans.Parameters.Add("Anonymous", player.CurrentSession.AnonymousID);
            trans.Parameters.Add("Token", loginToken);

            return await trans.BeginRequestAsync();
        }

        /// <summary>
        /// Parses a provider-list reply. A sender that is not an OpenXGame gives NullInput, and
        /// empty text gives InvalidResultOfInput. Malformed XML gives SystemParsingFailed, an Error
        /// root copies the server's code, message and level, and any exception while reading items
        /// gives SNS_CAN_NOT_GET_PROVIDERS. All of these except the first mark the provider request
        /// as failed; only a fully read list marks it succeeded.
        /// </summary>
        private ProcessResult ParseXMLGetProviders(XLiveTransport Transport, object Target)
        {
            ProcessResult result = new ProcessResult();
            OpenXGame session = Transport.Sender as OpenXGame;

            if (session == null)
            {
                result = ErrorHandler.MakeErrorResult((int)ErrorCodeValue.NullInput);
                return result;
            }

            string resultxml = Target as string;
            if (String.IsNullOrEmpty(resultxml))
            {
                session.SetSocialProvidersStatus(RequestState.RequestFailed);
                result = ErrorHandler.MakeErrorResult((int)ErrorCodeValue.InvalidResultOfInput);
                return result;
            }
            XElement dom = null;
            try
            {
                dom = XElement.Parse(resultxml);
            }
            catch (Exception)
            {
                session.SetSocialProvidersStatus(RequestState.RequestFailed);
                result = ErrorHandler.MakeErrorResult((int)ErrorCodeValue.SystemParsingFailed);
                return result;
            }

            // A reply whose root is named Error carries ErrorCode, ErrorMessage and Level
            // children, and ErrorCode has to parse as an integer.
            if (dom.Name == "Error")
            {
                result.ErrorCode = Int32.Parse(dom.Element("ErrorCode").Value);
                result.ErrorMessage = dom.Element("ErrorMessage").Value;
                result.Level = dom.Element("Level").Value;
                session.SetSocialProvidersStatus(RequestState.RequestFailed);
                return result;
            }

            try
            {
                // Items are read into local lists first. A missing child element (its Value then
                // throws), or an unparsable date or ExtensionType, therefore jumps to the catch
                // below before the shared lists are touched, and the previous cache stays as it
                // was.
                var list = dom.Element("ValidList").Elements("Item");
                var sns_Providers = new List<SocialNetworkProvider>();
                // Stays empty when no item carries a MemberId, so earlier contracts are cleared.
                List<SocialMemberContract> sns_Contracts = new List<SocialMemberContract>();

                foreach (var item in list)
                {
                    SocialNetworkProvider snsProvider = new SocialNetworkProvider();

                    // ProviderId, Name, Logo, LoginUrl and Url are required on every item; the
                    // contract fields below are read only when MemberId is present.
                    snsProvider.ID = item.Element("ProviderId").Value;
                    snsProvider.Name = item.Element("Name").Value;
                    snsProvider.Logo = item.Element("Logo").Value;
                    snsProvider.LoginUrl = item.Element("LoginUrl").Value;
                    snsProvider.Url = item.Element("Url").Value;
                    sns_Providers.Add(snsProvider);

                    var memberId = item.Element("MemberId");
                    // A contract is built only when the item has a MemberId and the current player
                    // exists and is not anonymous. In that case TokenExpireTimeUTC, ExtensionType
                    // and CreateTime become required too.
                    if (memberId != null && session.CurrentPlayer != null && session.CurrentPlayer.IsAnonymous == false)
                    {
                        SocialMemberContract sns_Contract = new SocialMemberContract(snsProvider, session.CurrentPlayer);
                        sns_Contract.MemberId = memberId.Value;
                        sns_Contract.TokenExpireTimeUTC = DateTime.Parse(item.Element("TokenExpireTimeUTC").Value);
                        // ExtensionType is matched to a LoginMode name without regard to case; an
                        // unknown name throws and fails the whole reply.
                        sns_Contract.Type = (LoginMode)Enum.Parse(typeof(LoginMode), item.Element("ExtensionType").Value, true);
                        sns_Contract.CreateTime = DateTime.Parse(item.Element("CreateTime").Value);
                        sns_Contracts.Add(sns_Contract);
                    }
                }

                //导入到缓存
                lock (session.WritableSNSProviders)
                {
                    // The cache is replaced, not merged, while a lock on the list itself is held,
                    // so code that locks the same list sees either the old set or the complete new
                    // one. An empty ValidList empties the cache.
                    session.WritableSNSProviders.Clear();
                    foreach (var provider in sns_Providers)
                    {
                        session.WritableSNSProviders.Add(provider);
                    }
                }

                //导入到player
                if (session.CurrentPlayer != null)
                {
                    lock (session.CurrentPlayer.WritableSNSContracts)
                    {
                        session.CurrentPlayer.WritableSNSContracts.Clear();
                        foreach (var contract in sns_Contracts)
                        {
                            session.CurrentPlayer.WritableSNSContracts.Add(contract);
                        }
                    }
                }
                session.SetSocialProvidersStatus(RequestState.RequestSucceed);
            }
            catch (Exception)
            {
                result = ErrorHandler.MakeErrorResult(ErrorHandler.SNS_CAN_NOT_GET_PROVIDERS);
                session.SetSocialProvidersStatus(RequestState.RequestFailed);
            }

            return result;
        }
        /// <summary>
        /// Parses a login-result reply. Empty text, malformed XML and an Error root give the same
        /// results as in ParseXMLGetProviders but set no session status. Otherwise each child of
        /// the root is handled by its element name, and names other than GameSession, Owner and
        /// Token are ignored.
        /// </summary>
        private ProcessResult ParseXMLGetSocialLoginResult(XLiveTransport Transport, Object Target)
        {
            ProcessResult result = new ProcessResult();
            string resultxml = Target as string;
            if (string.IsNullOrEmpty(resultxml))
            {
                result = ErrorHandler.MakeErrorResult((int)ErrorCodeValue.InvalidResultOfInput);
                return result;
            }
            XElement dom = null;
            try
            {
                dom = XElement.Parse(resultxml);
            }
            catch (Exception)
            {
                result = ErrorHandler.MakeErrorResult((int)ErrorCodeValue.SystemParsingFailed);
                return result;
            }
            if (dom.Name == "Error")
            {
                result.ErrorCode = Int32.Parse(dom.Element("ErrorCode").Value);
                result.ErrorMessage = dom.Element("ErrorMessage").Value;
                result.Level = dom.Element("Level").Value;
                return result;
            }

            OnlinePlayer3 player = Transport.Sender as OnlinePlayer3;

            try
            {
                // Changes are applied as each child is read, so an exception part-way through
                // keeps the changes already made, returns SNS_CAN_NOT_GET_LOGIN_RESULT and skips
                // marking the player as Social.
                var list = dom.Elements();
                foreach (var item in list)
                {
                    // update session attribute
                    if (item.Name == "GameSession")
                    {
                        // State is matched to a ServiceState name without regard to case, and
                        // Timeout has to parse as a 64-bit integer.
                        player.CurrentSession.States = (ServiceState)Enum.Parse(typeof(ServiceState), item.Attribute("State").Value, true);
                        player.CurrentSession.TimeOut = Int64.Parse(item.Attribute("Timeout").Value);
                    }

                    // update player information
                    if (item.Name == "Owner")
                    {
                        player.ID = item.Attribute("ID").Value;
                        player.AccountName = item.Attribute("AccountName").Value;
                        player.PlayerTicket = item.Attribute("PlayerTicket").Value;
                        player.Title = item.Attribute("Title").Value;
                        player.FeatureStates = ServiceState.Active;
                        // The PhotoUrl attribute has to be present, but an empty value leaves the
                        // existing Photo unchanged.
                        var photoUrl = item.Attribute("PhotoUrl").Value;
                        if (!string.IsNullOrEmpty(photoUrl))
                        {
                            player.Photo = XImageManager.GetXImage(photoUrl);
                        }
                    }

                    if(item.Name == "Token")
                    {
                        player.SocialLoginSucessToken = item.Value;
                        // The token is also written to the app's local settings under the same key
                        // name, so it persists beyond this player object.
                        ApplicationData.Current.LocalSettings.Values["SocialLoginSucessToken"] = player.SocialLoginSucessToken;
                    }
                }
                player.Type = PrivacyLevel.Social;
            }
            catch(Exception)
            {
                result = ErrorHandler.MakeErrorResult(ErrorHandler.SNS_CAN_NOT_GET_LOGIN_RESULT);
            }
            return result;
        }
    }
}
