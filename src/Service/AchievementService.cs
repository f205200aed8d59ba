/*
 * Sends achievement profile and award requests and parses their XML replies back into the same
 * AchievementItem. The constructor registers one parser per command string in the table shared
 * through XLiveService. Each Async method builds an XLiveTransport whose Command matches a
 * registered name and whose Sender is the achievement. The parser later found by
 * XLiveService.ProcessResult casts Sender back and writes the reply's fields onto it. Parsers
 * start from a fresh ProcessResult and replace it with an ErrorHandler result when the reply is
 * not a string, the sender has the wrong type, the server sends an Error element, or reading
 * throws.
 */
using System;
using System.Threading.Tasks;
using System.Xml;
using System.Globalization;
using System.IO;
namespace ElviRix.Service
{
    internal class AchievementService : XLiveService
    {
        /// <summary>
        /// Registration goes into a static dictionary through Dictionary.Add, so constructing a
        /// second AchievementService in the same process throws ArgumentException on the repeated
        /// command names.
        /// </summary>
        protected internal AchievementService()
        {
            // This key must equal the Command set in GetProfileAsync character for character,
            // since ProcessResult finds the parser by it.
            RegisterCommand("Achievements.GetProfile", ParseProfileAchievements);
            RegisterCommand("Achievements.Award", ParseAwardAchievements);
        }

        /// <summary>
        /// Get Achievement Profile async
        /// </summary>
        /// <param name="achievement">Get profile achievement</param>
        /// <returns></returns>
        public async Task<ProcessResult> GetProfileAsync(AchievementItem achievement)
        {
            // Validation throws NullReferenceException rather than returning an error result; a
            // whitespace-only ID such as "  " is rejected the same as null.
            if(achievement == null) throw new NullReferenceException("Achievement can not be null");
            if(achievement.ID == null || achievement.ID.Trim() == "") 
                throw new NullReferenceException("Achievement ID can not be null");

            XLiveTransport p_tran = XLiveTransport.Create(this);
            // Sender carries the achievement to ParseProfileAchievements, which casts it back and
            // fails with CAN_NO_GET_ACHIEVEMENT if it is not an AchievementItem.
            p_tran.Sender = achievement;
            p_tran.Command = "Achievements.GetProfile";
            p_tran.Parameters.Add("Achievement_ID", achievement.ID);
            
            // Session and player IDs are optional: each is sent only when present and not blank,
            // so a request may carry Achievement_ID alone.
            if(achievement.Session != null 
                && achievement.Session.ID != null 
                && achievement.Session.ID.Trim() != "")
            {
                p_tran.Parameters.Add("Game_Session", achievement.Session.ID);
            }

            if(achievement.Player != null 
                && achievement.Player.ID != null 
                && achievement.Player.ID.Trim() != "")
            {
                p_tran.Parameters.Add("Player_Id", achievement.Player.ID);
            }

            // Profile lookups go out without secure transport or encryption, unlike AwardAsync,
            // which sets IsSecureTransport.
            p_tran.IsSecureTransport = false;
            p_tran.IsEncrypt = false;

            return await p_tran.BeginRequestAsync();
        }

        /// <summary>
        /// Builds an award request for the achievement within the given session, throwing
        /// NullReferenceException if either argument is null; ParseAwardAchievements later writes
        /// the reply into the same achievement object.
        /// </summary>
        public async Task<ProcessResult> AwardAsync(AchievementItem achievement, OpenXGame session)
        {
            if(achievement == null) throw new NullReferenceException("Achievement can not be null");
            if(session == null) throw new NullReferenceException("Game Session can not be null");

            XLiveTransport p_tran = XLiveTransport.Create(this);
            p_tran.Sender = achievement;
            p_tran.Command = "Achievements.Award";

            // The achievement is identified by AchievementKey here, not by the ID that
            // GetProfileAsync sends.
            p_tran.Parameters.Add("Game_Session", session.ID);
            p_tran.Parameters.Add("Achievement_ID", achievement.AchievementKey);
            // A player ticket goes out only for a non-anonymous current player, while the
            // Anonymous ID is sent in every case.
            if(!session.CurrentPlayer.IsAnonymous)
            {
                p_tran.Parameters.Add("Player_Ticket", session.CurrentPlayer.PlayerTicket);
            }
            p_tran.Parameters.Add("Anonymous", session.AnonymousID);

            // Leaderboard and score are sent as a pair: if either is null or blank, neither
            // parameter is added.
            if(achievement.LeaderboardId != null 
                && achievement.LeaderboardId.Trim() != ""
                && achievement.Score != null
                && achievement.Score.Trim() != "")
            {
                p_tran.Parameters.Add("LeaderboardID", achievement.LeaderboardId);
                p_tran.Parameters.Add("GameScore", achievement.Score);
            }
            if(achievement.Comments != null && achievement.Comments.Trim() != "")
            {
                p_tran.Parameters.Add("Comments", achievement.Comments);
            }
            // IsOnline is sent only together with a Time. The time is formatted with the fixed
            // en-us culture, the same culture both parsers use to read EarnedDateTime, so the
            // format does not depend on the device's culture.
            if(achievement.Time != null)
            {
                p_tran.Parameters.Add("Time", achievement.Time.Value.ToString(new CultureInfo("en-us")));
                p_tran.Parameters.Add("IsOnline", achievement.IsOnline.ToString());
            }

            p_tran.IsSecureTransport = true;
            p_tran.IsEncrypt = false;

            return await p_tran.BeginRequestAsync();
        }

        /// <summary>
        /// Walks every element of the profile reply and copies recognised values onto the
        /// AchievementItem held in Transport.Sender. Values already written stay on the object even
        /// when a later step turns the result into an error.
        /// </summary>
        private ProcessResult ParseProfileAchievements(XLiveTransport Transport, object Target)
        {
            var result = new ProcessResult();
            var xmlStr = Target as string;
            if(xmlStr == null) 
            {
                result = ErrorHandler.MakeErrorResult(ErrorHandler.XML_FORMAT_ERROR);
                return result;
            }
            var achievement = Transport.Sender as AchievementItem;
            if(achievement == null) 
            {
                result = ErrorHandler.MakeErrorResult(ErrorHandler.CAN_NO_GET_ACHIEVEMENT);
                return result;
            }
            var sr = new StringReader(xmlStr);
            var reader = XmlReader.Create(sr);
            try{
                while (reader.Read())
                {
                    // Only start tags are matched, and names are compared wherever the element
                    // appears, whatever its depth.
                    if (reader.NodeType != XmlNodeType.Element) continue;
                    if (reader.Name == "Error")
                    {
                        // ErrorHandle reads on to the end of the document and fills result with
                        // the server's code, message and level, so the break only leaves a loop
                        // that is already finished.
                        ErrorHandle(result,reader);
                        break;
                    }
                    else if (reader.Name == "Profile")
                    {
                        var p_id = reader.GetAttribute("ID");
                        // Ordinal string comparison: a reply ID of "A1" against a local ID of "a1"
                        // ends parsing with PROFILE_ID_NO_SANME.
                        if(p_id != achievement.ID)
                        {
                            result = ErrorHandler.MakeErrorResult(ErrorHandler.PROFILE_ID_NO_SANME);
                            break;
                        }
                    }
                    else if(reader.Name == "Description")
                    {
                        // ReadStartElement steps inside the element so that ReadContentAsString
                        // returns its text; blank text leaves the existing Description untouched.
                        reader.ReadStartElement();
                        var p_str = reader.ReadContentAsString();
                        if(p_str != null && p_str.Trim() != ""){
                            achievement.Description = p_str;
                        }
                    }
                    else if(reader.Name == "Rank")
                    {
                        // do nothing
                    }
                    else if(reader.Name == "HowtoEarn")
                    {
                        reader.ReadStartElement();
                        var p_str = reader.ReadContentAsString();
                        if(p_str != null && p_str.Trim() != ""){
                            achievement.HowTo = p_str;
                        }
                    }
                    else if(reader.Name == "IsSecret")
                    {
                        // do nothing
                    }
                    else if(reader.Name == "Image")
                    {
                        // do nothing
                    }
                    else if(reader.Name == "MaxVersion")
                    {
                        // do nothing
                    }
                    else if(reader.Name == "MinVersion")
                    {
                        // do nothing
                    }
                    else if(reader.Name == "Point")
                    {
                        reader.ReadStartElement();
                        var p_str = reader.ReadContentAsString();
                        if(p_str != null && p_str.Trim() != ""){
                            // Text such as "12" becomes 12. "abc" throws FormatException and
                            // yields FORMAT_ERROR, while a number too large for Int32 throws
                            // OverflowException and falls through to NORMAL_ERROR.
                            achievement.Point = System.Convert.ToInt32(p_str);
                        } 
                    }
                    else if(reader.Name == "Award")
                    {
                        var p_online =  reader.GetAttribute("EarnedOnline");
                        // Only a case-insensitive "true" counts: "True" gives true, while "yes",
                        // an empty value or a missing attribute give false.
                        var IsOnline = p_online != null 
                            && p_online.Trim() != ""
                            && p_online.ToLower() == "true";
                        var p_score = reader.GetAttribute("GameScore");
                        var p_time = reader.GetAttribute("EarnedDateTime");
                        achievement.IsOnline = IsOnline;
                        // Score is overwritten even when the attribute is absent, which sets it to
                        // null; Time keeps its previous value unless EarnedDateTime is non-blank.
                        achievement.Score = p_score;
                        if(p_time != null && p_time.Trim() != "")
                        {
                            // Fixed en-us culture, as for the Award reply.
                            achievement.Time = System.Convert.ToDateTime(p_time,new CultureInfo("en-us"));
                        }
                    }
                    
                }
            }catch(XmlException e){
                 // Each catch replaces the result with its own code and keeps the exception
                 // message and object. FormatException must stay ahead of the general Exception
                 // handler, or format failures would report NORMAL_ERROR instead of FORMAT_ERROR.
                 result = ErrorHandler.MakeErrorResult(ErrorHandler.XML_DOCUMENT_ERROR);
                 result.ErrorMessage = e.Message;
                 result.InnerException = e;
            }catch(FormatException e){
                 result = ErrorHandler.MakeErrorResult(ErrorHandler.FORMAT_ERROR);
                 result.ErrorMessage = e.Message;
                 result.InnerException = e;
            }catch(Exception e){
                 result = ErrorHandler.MakeErrorResult(ErrorHandler.NORMAL_ERROR);
                 result.ErrorMessage = e.Message;
                 result.InnerException = e;
            }
            return result;
        }
        
        /// <summary>
        /// Parses the award reply without checking any ID, unlike the profile parser. It takes ID,
        /// title, description, flags and points from the Achievement element's attributes and
        /// overwrites them on the sender's AchievementItem.
        /// </summary>
        private ProcessResult ParseAwardAchievements(XLiveTransport Transport, object Target)
        {
            var result = new ProcessResult();
            var xmlStr = Target as string;
            if(xmlStr == null) 
            {
                result = ErrorHandler.MakeErrorResult(ErrorHandler.XML_FORMAT_ERROR);
                return result;
            }
            var achievement = Transport.Sender as AchievementItem;
            if(achievement == null) 
            {
                result = ErrorHandler.MakeErrorResult(ErrorHandler.CAN_NO_GET_ACHIEVEMENT);
                return result;
            }
            var sr = new StringReader(xmlStr);
            var reader = XmlReader.Create(sr);
            try{
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element) continue;
                    if (reader.Name == "Error")
                    {
                        ErrorHandle(result,reader);
                        break;
                    }
                    else if (reader.Name == "Achievement")
                    {
                        // Every attribute is assigned even when missing, so an absent ID, Title or
                        // Description becomes null and an absent flag becomes false.
                        var p_id = reader.GetAttribute("ID");
                        var p_title = reader.GetAttribute("Title");
                        var p_des = reader.GetAttribute("Description");
                        var p_issecret = reader.GetAttribute("IsSecret");
                        var isSecret = p_issecret != null 
                            && p_issecret.Trim() != ""
                            && p_issecret.ToLower() == "true";
                        var p_isEarned = reader.GetAttribute("IsEarned");
                        var isEarned = p_isEarned != null 
                            && p_isEarned.Trim() != ""
                            && p_isEarned.ToLower() == "true";
                        var p_imgurl = reader.GetAttribute("ImageUrl");
                        // Convert.ToInt32 turns a missing Point attribute (null) into 0, while
                        // non-numeric text throws FormatException and ends in FORMAT_ERROR.
                        var point = System.Convert.ToInt32(reader.GetAttribute("Point"));
                        achievement.ID = p_id;
                        achievement.Name = p_title;
                        achievement.Description = p_des;
                        achievement.IsSecret = isSecret;
                        achievement.IsEarned = isEarned;
                        achievement.Point = point;
                        // The image is fetched only for a non-blank ImageUrl; otherwise any image
                        // already on the achievement is kept.
                        if(p_imgurl != null && p_imgurl.Trim() != ""){
                            achievement.Image = XImageManager.GetXImage(p_imgurl);
                        }
                    }
                    else if(reader.Name == "Award")
                    {
                        // Same Award handling as in ParseProfileAchievements, so both replies
                        // leave IsOnline, Score and Time in the same form.
                        var p_online =  reader.GetAttribute("EarnedOnline");
                        var IsOnline = p_online != null 
                            && p_online.Trim() != ""
                            && p_online.ToLower() == "true";
                        var p_score = reader.GetAttribute("GameScore");
                        var p_time = reader.GetAttribute("EarnedDateTime");
                        achievement.IsOnline = IsOnline;
                        achievement.Score = p_score;
                        if(p_time != null && p_time.Trim() != "")
                        {
                            achievement.Time = System.Convert.ToDateTime(p_time,new CultureInfo("en-us"));
                        }
                    }
                }
            }catch(XmlException e){
                 result = ErrorHandler.MakeErrorResult(ErrorHandler.XML_DOCUMENT_ERROR);
                 result.ErrorMessage = e.Message;
                 result.InnerException = e;
            }catch(FormatException e){
                 result = ErrorHandler.MakeErrorResult(ErrorHandler.FORMAT_ERROR);
                 result.ErrorMessage = e.Message;
                 result.InnerException = e;
            }catch(Exception e){
                 result = ErrorHandler.MakeErrorResult(ErrorHandler.NORMAL_ERROR);
                 result.ErrorMessage = e.Message;
                 result.InnerException = e;
            }
            return result;
        }
    }
}
