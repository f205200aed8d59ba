// Part of the plain stand-in for the game service: the in-memory state and the answer to each
// command, computed from the request's parameters. A small fixed catalogue (games, categories,
// leaderboards, achievements, announcements, social providers) is the service's own data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace XLiveServerStub
{
    internal sealed class ServiceState
    {
        private const string Host = "http://api.playernet.example";

        private sealed class Account
        {
            public string ID, Name, Password, Title, PhotoUrl = "", Provider;
            public DateTime Created = DateTime.UtcNow;
            public byte[] Photo;
            public readonly HashSet<string> Games = new HashSet<string>();
        }

        private sealed class Session
        {
            public string ID, GameID, Anonymous, Ticket;
            public Account Player;
            public int State = 1;
        }

        private sealed class Game
        {
            public string ID, Name, Description, Developer, Category, Tag, Type = "Game", Price = "0";
            public float Rating = 4;
            public bool Published = true;
        }

        private sealed class Score
        {
            public string Board, GameID, Anonymous, Value, Comment, Rating;
            public Account Player;
            public double Order;
            public DateTime Time = DateTime.UtcNow;
        }

        private sealed class Award
        {
            public string GameID, AchievementID, PlayerKey, GameScore;
            public bool Online;
            public DateTime Time;
        }

        private sealed class ServiceException : Exception
        {
            public readonly int Code;

            public ServiceException(int code, string message) : base(message)
            {
                Code = code;
            }
        }

        // The service's own error codes.
        private const int MissingParameter = 10001, UnknownSession = 10002, WrongPassword = 10003, AccountExists = 10004,
            InvalidTicket = 10005, UnknownPlayer = 10006, UnknownLeaderboard = 10007, InvalidScore = 10008,
            UnknownAchievement = 10009, UnknownGame = 10010, InvalidToken = 10011, SessionClosed = 10012,
            UnknownCommand = 10013;

        private static readonly string[][] Leaderboards =
        {
            new[] { "high-score", "High Score", "Int" },
            new[] { "accuracy", "Accuracy", "Float" },
            new[] { "best-time", "Best Time", "DateTime" }
        };

        // ID, title, description, how to earn, points, secret
        private static readonly string[][] Achievements =
        {
            new[] { "first-win", "First Win", "Win a match", "Win any match", "10", "false" },
            new[] { "ten-wins", "Ten Wins", "Win ten matches", "Win ten matches in a row", "20", "false" },
            new[] { "secret-room", "Secret Room", "Find the hidden room", "Look behind the waterfall", "50", "true" }
        };

        private static readonly string[][] Categories = { new[] { "action", "Action" }, new[] { "puzzle", "Puzzle" }, new[] { "sports", "Sports" } };

        private static readonly string[][] Providers = { new[] { "circle", "Circle" }, new[] { "notes", "Notes" } };

        public readonly List<string> Requests = new List<string>();
        private readonly Dictionary<string, Game> m_Games = new Dictionary<string, Game>();
        private readonly List<Account> m_Accounts = new List<Account>();
        private readonly List<Session> m_Sessions = new List<Session>();
        private readonly List<Score> m_Scores = new List<Score>();
        private readonly List<Award> m_Awards = new List<Award>();
        private readonly HashSet<Tuple<string, string>> m_Follows = new HashSet<Tuple<string, string>>();
        private readonly Dictionary<string, Account> m_Tokens = new Dictionary<string, Account>();
        private int m_NextID;

        public ServiceState()
        {
            AddGame(new Game { ID = "space-race", Name = "Space Race", Description = "Race through the stars", Developer = "Orbit Works", Category = "action", Tag = "racing,space", Price = "1.99", Rating = 4.5f });
            AddGame(new Game { ID = "block-drop", Name = "Block Drop", Description = "Drop and stack blocks", Developer = "Cube Studio", Category = "puzzle", Tag = "blocks,family", Rating = 3.5f });
            AddGame(new Game { ID = "goal-keeper", Name = "Goal Keeper", Description = "Stop every shot", Developer = "Field Games", Category = "sports", Tag = "football", Price = "0.99", Rating = 4 });
            AddGame(new Game { ID = "word-grid", Name = "Word Grid", Description = "Find the hidden words", Developer = "Cube Studio", Category = "puzzle", Tag = "words,family", Type = "App", Rating = 5 });
            AddGame(new Game { ID = "tank-duel", Name = "Tank Duel", Description = "Not released yet", Developer = "Orbit Works", Category = "action", Tag = "tanks", Published = false });
        }

        private void AddGame(Game game)
        {
            m_Games.Add(game.ID, game);
        }

        public string Handle(string command, Dictionary<string, string> query)
        {
            try
            {
                switch (command)
                {
                    case "Logon.CreateSession": return CreateSession(query);
                    case "Logon.QuerySession": return SessionReply(OpenSession(query, "Game_Session"), null);
                    case "Logon.CloseSession": return CloseSession(query);
                    case "Logon.CreateAccount": return CreateAccount(query);
                    case "Logon.Logon": return Logon(query);
                    case "Logon.Logoff": return Logoff(query);
                    case "Logon.UploadPhoto": return UploadPhoto(query);
                    case "Game.GetProfile": return GameProfile(query);
                    case "Game.GetLeaderboards": return GetLeaderboards(query);
                    case "Game.GetOnlinePlayer": return GetOnlinePlayer(query);
                    case "Game.GetAchievements": return GetGameAchievements(query);
                    case "Game.GetList": return GetGameList(query);
                    case "Game.GetCategory": return GetCategories(query);
                    case "Player.GetProfile": return PlayerProfile(query);
                    case "Player.GetMyScores": return PlayerScores(query);
                    case "Player.GetMyAchievements": return PlayerAchievements(query);
                    case "Player.GetFirends": return PlayerFriends(query);
                    case "Player.GetMyGames": return PlayerGames(query);
                    case "Leaderboard.GetHighScores":
                    case "Leaderboard.GetMyScores":
                    case "Leaderboard.GetFriendsScores":
                    case "Leaderboard.GetPlayersScores": return GetScores(command, query);
                    case "Leaderboard.SubmitScore": return SubmitScore(query);
                    case "Achievements.Award": return AwardAchievement(query);
                    case "Achievements.GetProfile": return AchievementProfile(query);
                    case "Friends.AddFollow":
                    case "Friends.RemoveFollow":
                    case "Friends.ShowFollow": return Follow(command, query);
                    case "SNS.GetAvailableProviders": return GetProviders(query);
                    case "SNS.GetLoginResult": return SocialLogin(query);
                    case "Tools.UtcNow": return new XElement("DateTime", DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture)).ToString();
                    case "Announcement.GetList": return GetAnnouncements(query);
                    default: throw new ServiceException(UnknownCommand, "Unknown command " + command);
                }
            }
            catch (ServiceException e)
            {
                return new XElement("Error", new XElement("ErrorCode", e.Code), new XElement("ErrorMessage", e.Message),
                    new XElement("Level", "Error")).ToString(SaveOptions.DisableFormatting);
            }
        }

        public bool StorePhoto(string playerID, byte[] photo)
        {
            Account account = m_Accounts.FirstOrDefault(a => a.ID == playerID);
            if (account == null || photo.Length == 0)
            {
                return false;
            }
            account.Photo = photo;
            account.PhotoUrl = Host + "/photo/" + playerID;
            return true;
        }

        public byte[] GetPhoto(string playerID)
        {
            Account account = m_Accounts.FirstOrDefault(a => a.ID == playerID);
            return account == null ? null : account.Photo;
        }

        #region Parameters and look-ups

        private static string Required(Dictionary<string, string> query, string name)
        {
            string value;
            if (!query.TryGetValue(name, out value) || value.Trim() == "")
            {
                throw new ServiceException(MissingParameter, "Missing parameter " + name);
            }
            return value;
        }

        private static string Optional(Dictionary<string, string> query, string name)
        {
            string value;
            return query.TryGetValue(name, out value) && value.Trim() != "" ? value : null;
        }

        private static int Number(Dictionary<string, string> query, string name, int fallback)
        {
            string value = Optional(query, name);
            int number;
            if (value == null)
            {
                return fallback;
            }
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) || number < 0)
            {
                throw new ServiceException(MissingParameter, "Invalid parameter " + name);
            }
            return number;
        }

        private Session OpenSession(Dictionary<string, string> query, string name)
        {
            string id = Required(query, name);
            Session session = m_Sessions.FirstOrDefault(s => s.ID == id);
            if (session == null)
            {
                throw new ServiceException(UnknownSession, "Unknown game session");
            }
            if (session.State > 1)
            {
                throw new ServiceException(SessionClosed, "The game session is closed");
            }
            return session;
        }

        private Account ByTicket(Dictionary<string, string> query)
        {
            string ticket = Required(query, "Player_Ticket");
            Session session = m_Sessions.FirstOrDefault(s => s.Ticket == ticket && s.Player != null && s.State <= 1);
            if (session == null)
            {
                throw new ServiceException(InvalidTicket, "Invalid player ticket");
            }
            return session.Player;
        }

        private Account ByID(string id)
        {
            Account account = m_Accounts.FirstOrDefault(a => string.Equals(a.ID, id, StringComparison.OrdinalIgnoreCase));
            if (account == null)
            {
                throw new ServiceException(UnknownPlayer, "Unknown player " + id);
            }
            return account;
        }

        private Account ByName(string name)
        {
            return m_Accounts.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private Game GameByID(string id)
        {
            Game game;
            if (!m_Games.TryGetValue(id, out game))
            {
                throw new ServiceException(UnknownGame, "Unknown game " + id);
            }
            return game;
        }

        private static string[] Board(string id)
        {
            string[] board = Leaderboards.FirstOrDefault(b => b[0] == id);
            if (board == null)
            {
                throw new ServiceException(UnknownLeaderboard, "Unknown leaderboard " + id);
            }
            return board;
        }

        private static string[] AchievementByID(string id)
        {
            string[] achievement = Achievements.FirstOrDefault(a => a[0] == id);
            if (achievement == null)
            {
                throw new ServiceException(UnknownAchievement, "Unknown achievement " + id);
            }
            return achievement;
        }

        private static string Xml(string root, params object[] content)
        {
            return new XElement(root, content).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// 1: id follows other; 2: other follows id; 3: both; 0: neither.
        /// </summary>
        private int FollowState(string id, string other)
        {
            return (m_Follows.Contains(Tuple.Create(id, other)) ? 1 : 0) + (m_Follows.Contains(Tuple.Create(other, id)) ? 2 : 0);
        }

        private bool IsOnline(Account account)
        {
            return m_Sessions.Any(s => s.Player == account && s.State <= 1);
        }

        #endregion

        #region Logon

        private string CreateSession(Dictionary<string, string> query)
        {
            string key = Required(query, "Secret_key");
            var session = new Session
            {
                ID = Guid.NewGuid().ToString("N"),
                GameID = "game-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))).Substring(0, 12).ToLowerInvariant(),
                Anonymous = Required(query, "Anonymous")
            };
            if (!m_Games.ContainsKey(session.GameID))
            {
                AddGame(new Game { ID = session.GameID, Name = "Game " + session.GameID.Substring(5), Description = "The game of this secret key", Developer = "Independent", Category = "action", Tag = "new" });
            }
            string account = Optional(query, "Account");
            string token = Optional(query, "Token");
            if (account != null)
            {
                session.Player = CheckPassword(account, Optional(query, "Password"));
            }
            else if (token != null)
            {
                if (!m_Tokens.TryGetValue(token, out session.Player))
                {
                    throw new ServiceException(InvalidToken, "Invalid social token");
                }
            }
            m_Sessions.Add(session);
            return SessionReply(session, session.Player == null ? null : LogOn(session, session.Player));
        }

        private string CloseSession(Dictionary<string, string> query)
        {
            Session session = OpenSession(query, "Game_Session");
            session.State = 2;
            return SessionReply(session, null);
        }

        private string CreateAccount(Dictionary<string, string> query)
        {
            Session session = OpenSession(query, "Game_Session");
            string name = Required(query, "Account");
            if (ByName(name) != null)
            {
                throw new ServiceException(AccountExists, "Account " + name + " already exists");
            }
            var account = new Account { ID = "P" + (++m_NextID), Name = name, Password = Required(query, "Password"), Title = Required(query, "Title") };
            m_Accounts.Add(account);
            return SessionReply(session, LogOn(session, account));
        }

        private string Logon(Dictionary<string, string> query)
        {
            Session session = OpenSession(query, "Game_Session");
            Account account = CheckPassword(Required(query, "Account"), Required(query, "Password"));
            return SessionReply(session, LogOn(session, account));
        }

        private Account CheckPassword(string name, string password)
        {
            Account account = ByName(name);
            if (account == null || account.Password != password)
            {
                throw new ServiceException(WrongPassword, "Wrong account or password");
            }
            return account;
        }

        private static string LogOn(Session session, Account account)
        {
            session.Player = account;
            session.Ticket = Guid.NewGuid().ToString("N");
            account.Games.Add(session.GameID);
            return session.Ticket;
        }

        private string Logoff(Dictionary<string, string> query)
        {
            Session session = OpenSession(query, "Game_Session");
            session.Player = null;
            session.Ticket = null;
            return SessionReply(session, null);
        }

        /// <summary>
        /// The GameSession element and the session's current player; the ticket is sent only when a
        /// logon gave one.
        /// </summary>
        private static string SessionReply(Session session, string ticket)
        {
            XElement owner;
            if (session.Player == null)
            {
                owner = new XElement("Owner", new XAttribute("Type", "Anonymous"), new XAttribute("ID", session.Anonymous));
            }
            else
            {
                owner = new XElement("Owner", new XAttribute("Type", "Online"), new XAttribute("IsCurrentPlayer", "1"),
                    new XAttribute("ID", session.Player.ID), new XAttribute("AccountName", session.Player.Name),
                    new XAttribute("Title", session.Player.Title), new XAttribute("PhotoUrl", session.Player.PhotoUrl));
                if (ticket != null)
                {
                    owner.Add(new XAttribute("PlayerTicket", ticket));
                }
            }
            return Xml("Session", new XElement("GameSession", new XAttribute("GameID", session.GameID),
                new XAttribute("State", session.State), new XAttribute("Timeout", 1800), session.ID), owner);
        }

        private string UploadPhoto(Dictionary<string, string> query)
        {
            OpenSession(query, "Game_Session");
            Account account = ByTicket(query);
            return Xml("Upload", new XElement("Url", new XAttribute("UploadUrl", Host + "/upload/" + account.ID)));
        }

        #endregion

        #region Games

        private XElement GameElement(string name, Game game)
        {
            return new XElement(name, new XAttribute("ID", game.ID), new XAttribute("Name", game.Name),
                new XAttribute("PhotoUrl", Host + "/image/" + game.ID));
        }

        private string GameProfile(Dictionary<string, string> query)
        {
            Game game = GameByID(Required(query, "Game_ID"));
            return Xml("Game",
                new XElement("ID", game.ID), new XElement("Name", game.Name), new XElement("Description", game.Description),
                new XElement("Developer", new XAttribute("ID", "contact@" + game.Developer.Replace(" ", "").ToLowerInvariant() + ".example"), game.Developer),
                new XElement("Price", game.Price), new XElement("Category", game.Category), new XElement("Released", "2013-05-01"),
                new XElement("SupportDevices", "PC,Tablet"), new XElement("URL", Host + "/games/" + game.ID),
                new XElement("ImageURL", Host + "/image/" + game.ID), new XElement("Tag", game.Tag),
                new XElement("DownloadNumber", m_Accounts.Count(a => a.Games.Contains(game.ID))),
                new XElement("OnlineNumber", m_Sessions.Count(s => s.GameID == game.ID && s.State <= 1)),
                new XElement("TotalNumber", m_Sessions.Count(s => s.GameID == game.ID)),
                new XElement("MarketplaceID", "market-" + game.ID));
        }

        private string GetLeaderboards(Dictionary<string, string> query)
        {
            OpenSession(query, "Game_Session");
            return Xml("Leaderboards", Leaderboards.Select(b => new XElement("Leaderboard",
                new XAttribute("ID", b[0]), new XAttribute("Title", b[1]), new XAttribute("DataType", b[2]))));
        }

        private string GetOnlinePlayer(Dictionary<string, string> query)
        {
            Session session = OpenSession(query, "Game_Session");
            var players = m_Sessions.Where(s => s.GameID == session.GameID && s.State <= 1 && s.Player != null)
                .Select(s => s.Player).Distinct();
            return Xml("Players", players.Select(p => new XElement("Player", new XAttribute("ID", p.ID),
                new XAttribute("Account", p.Name), new XAttribute("Title", p.Title), new XAttribute("OnlineState", 2),
                new XAttribute("FollowStates", session.Player == null ? 0 : FollowState(session.Player.ID, p.ID)),
                new XAttribute("PhotoUrl", p.PhotoUrl))));
        }

        private XElement AchievementElement(string[] achievement, Award award)
        {
            var element = new XElement("Achievement", new XAttribute("ID", achievement[0]), new XAttribute("Title", achievement[1]),
                new XAttribute("Description", achievement[2]), new XAttribute("IsSecret", achievement[5]),
                new XAttribute("IsEarned", award == null ? "false" : "true"), new XAttribute("ImageUrl", Host + "/image/" + achievement[0]),
                new XAttribute("Point", achievement[4]));
            if (award != null)
            {
                element.Add(AwardAttributes(award));
            }
            return element;
        }

        private static object[] AwardAttributes(Award award)
        {
            return new object[] { new XAttribute("EarnedOnline", award.Online ? "true" : "false"), new XAttribute("GameScore", award.GameScore ?? ""),
                new XAttribute("EarnedDateTime", award.Time.ToString(CultureInfo.GetCultureInfo("en-US"))) };
        }

        private Award FindAward(string gameID, string achievementID, string playerKey)
        {
            return m_Awards.FirstOrDefault(a => a.GameID == gameID && a.AchievementID == achievementID && a.PlayerKey == playerKey);
        }

        private string GetGameAchievements(Dictionary<string, string> query)
        {
            Session session = OpenSession(query, "Game_Session");
            string gameID = Optional(query, "Game_ID") ?? session.GameID;
            GameByID(gameID);
            string player = Required(query, "Player_ID");
            var page = Achievements.Skip(Number(query, "Offset", 0)).Take(Number(query, "Size", 30));
            return Xml("Achievements", page.Select(a => AchievementElement(a, FindAward(gameID, a[0], player))));
        }

        /// <summary>
        /// Filters the catalogue by type, category, tag and publish status, sorts it by Name,
        /// Price or Rank (best first) when asked, and returns the page Offset/Size.
        /// </summary>
        private string GetGameList(Dictionary<string, string> query)
        {
            Required(query, "Game_ID");
            IEnumerable<Game> games = m_Games.Values;
            string type = Optional(query, "Type");
            string category = Optional(query, "Category");
            string tag = Optional(query, "Tag");
            string publish = Optional(query, "PublishStatus") ?? "Published";
            if (type != null) games = games.Where(g => g.Type == type);
            if (category != null) games = games.Where(g => g.Category == category);
            if (tag != null) games = games.Where(g => g.Tag.Split(',').Contains(tag));
            if (publish != "All") games = games.Where(g => g.Published == (publish == "Published"));
            switch (Optional(query, "Sort"))
            {
                case "Name": games = games.OrderBy(g => g.Name); break;
                case "Price": games = games.OrderBy(g => double.Parse(g.Price, CultureInfo.InvariantCulture)); break;
                case "Rank": games = games.OrderByDescending(g => g.Rating); break;
            }
            games = games.Skip(Number(query, "Offset", 0)).Take(Number(query, "Size", 30));
            return Xml("Game", games.Select(g => new XElement("Item", new XAttribute("ID", g.ID), new XAttribute("Name", g.Name),
                new XAttribute("Description", g.Description), new XAttribute("Developer", g.Developer),
                new XAttribute("MarketplaceId", "market-" + g.ID), new XAttribute("Price", g.Price), new XAttribute("Category", g.Category),
                new XAttribute("Rank", g.Rating.ToString(CultureInfo.InvariantCulture)), new XAttribute("PhotoUrl", Host + "/image/" + g.ID))));
        }

        private string GetCategories(Dictionary<string, string> query)
        {
            OpenSession(query, "Game_Session");
            return Xml("Categories", Categories.Select(c => new XElement("Category", new XAttribute("ID", c[0]), new XAttribute("Name", c[1]))));
        }

        private string GetAnnouncements(Dictionary<string, string> query)
        {
            Session session = OpenSession(query, "Game_Session");
            Game game = GameByID(session.GameID);
            return Xml("Announcement", new XElement("Items",
                new XElement("Item", new XElement("ID", "1"), new XElement("Publisher", game.ID), new XElement("PublisherName", game.Name),
                    new XElement("Title", "Welcome"), new XElement("Text", "Welcome to " + game.Name), new XElement("Type", "News"), new XElement("Level", 1)),
                new XElement("Item", new XElement("ID", "2"), new XElement("Publisher", "service"), new XElement("PublisherName", "Game Service"),
                    new XElement("Title", "Maintenance"), new XElement("Text", "The service rests on Sunday night"), new XElement("Type", "Notice"), new XElement("Level", 2))));
        }

        #endregion

        #region Players

        private string PlayerProfile(Dictionary<string, string> query)
        {
            Account account = ByID(Required(query, "Player_ID"));
            int followings = m_Follows.Count(f => f.Item1 == account.ID);
            int followers = m_Follows.Count(f => f.Item2 == account.ID);
            var awards = m_Awards.Where(a => a.PlayerKey == account.ID).ToList();
            return Xml("Player", new XElement("Profile", new XAttribute("ID", account.ID), new XAttribute("State", IsOnline(account) ? 0 : 1),
                new XElement("Name", account.Title), new XElement("Motto", "Play fair"), new XElement("Region", "Earth"),
                new XElement("Party", "None"), new XElement("Level", 1 + awards.Count), new XElement("Reputation", "Good"),
                new XElement("HomePage", Host + "/players/" + account.ID),
                new XElement("Friends", m_Follows.Count(f => f.Item1 == account.ID && FollowState(account.ID, f.Item2) == 3)),
                new XElement("Following", followings), new XElement("Followers", followers), new XElement("Listed", 0),
                new XElement("Points", awards.Sum(a => int.Parse(AchievementByID(a.AchievementID)[4]))),
                new XElement("MyGames", account.Games.Count), new XElement("FavoriteGames", 0),
                new XElement("MyAchievements", awards.Count)));
        }

        private string PlayerScores(Dictionary<string, string> query)
        {
            Account account = ByID(Required(query, "Player_ID"));
            return Xml("Scores", m_Scores.Where(s => s.Player == account).Select(s => new XElement("Score",
                new XAttribute("GameID", s.GameID), new XAttribute("GameName", GameByID(s.GameID).Name),
                new XAttribute("LeaderboardId", s.Board), new XAttribute("LeaderboardName", Board(s.Board)[1]),
                new XAttribute("Score", s.Value), new XAttribute("Rank", Rank(s)), new XAttribute("PhotoUrl", account.PhotoUrl))));
        }

        private string PlayerAchievements(Dictionary<string, string> query)
        {
            Account account = ByID(Required(query, "Player_ID"));
            var awards = m_Awards.Where(a => a.PlayerKey == account.ID).OrderByDescending(a => a.Time).ToList();
            var games = account.Games.Union(awards.Select(a => a.GameID)).Select(GameByID);
            return Xml("Player", new XAttribute("ID", account.ID),
                new XElement("RecentAchievements", awards.Take(10).Select(a => AchievementElement(AchievementByID(a.AchievementID), a))),
                new XElement("Games", games.Select(g => GameElement("Game", g)
                    .WithAttributes(new XAttribute("AwardCount", awards.Count(a => a.GameID == g.ID)), new XAttribute("TotalCount", Achievements.Length)))));
        }

        /// <summary>
        /// The players that Player_ID follows (1), that follow it (2), or both (3); with
        /// Follow_States 0, the players with neither.
        /// </summary>
        private string PlayerFriends(Dictionary<string, string> query)
        {
            Account account = ByID(Required(query, "Player_ID"));
            string filter = Optional(query, "Follow_States");
            var friends = m_Accounts.Where(a => a != account).Select(a => Tuple.Create(a, FollowState(account.ID, a.ID)))
                .Where(f => filter == null ? f.Item2 != 0 : f.Item2.ToString() == filter);
            return Xml("Friends", friends.Select(f => new XElement("Friend", new XAttribute("ID", f.Item1.ID),
                new XAttribute("Account", f.Item1.Name), new XAttribute("Title", f.Item1.Title),
                new XAttribute("OnlineState", IsOnline(f.Item1) ? 0 : 1), new XAttribute("FollowStates", f.Item2),
                new XAttribute("PhotoUrl", f.Item1.PhotoUrl))));
        }

        private string PlayerGames(Dictionary<string, string> query)
        {
            Account account = ByID(Required(query, "Player_ID"));
            return Xml("Games", account.Games.Select(GameByID).Select(g => GameElement("Game", g).WithAttributes(
                new XAttribute("Developer", g.Developer), new XAttribute("UserRating", (int)g.Rating), new XAttribute("MarketplaceId", "market-" + g.ID))));
        }

        private string Follow(string command, Dictionary<string, string> query)
        {
            Account me = ByTicket(query);
            Account other = ByID(Required(query, "Player_ID"));
            var follow = Tuple.Create(me.ID, other.ID);
            if (command == "Friends.AddFollow" && me != other)
            {
                m_Follows.Add(follow);
            }
            else if (command == "Friends.RemoveFollow")
            {
                m_Follows.Remove(follow);
            }
            return Xml("Friends", new XElement("Follow", new XAttribute("FollowStates", FollowState(me.ID, other.ID))));
        }

        #endregion

        #region Leaderboards

        /// <summary>
        /// Int and Float boards rank the highest value first, a DateTime (time span) board the
        /// lowest.
        /// </summary>
        private static bool LowestFirst(string board)
        {
            return Board(board)[2] == "DateTime";
        }

        private IEnumerable<Score> Ranked(string board)
        {
            var scores = m_Scores.Where(s => s.Board == board);
            return LowestFirst(board) ? scores.OrderBy(s => s.Order) : scores.OrderByDescending(s => s.Order);
        }

        private int Rank(Score score)
        {
            return Ranked(score.Board).ToList().IndexOf(score) + 1;
        }

        private XElement ScoreElement(Score score)
        {
            var element = new XElement("Score", new XAttribute("Type", score.Player == null ? "Anonymous" : "Online"),
                new XAttribute("Score", score.Value), new XAttribute("Rank", Rank(score)));
            if (score.Player == null)
            {
                element.Add(new XAttribute("Anonymous", score.Anonymous));
            }
            else
            {
                element.Add(new XAttribute("Account", score.Player.Name), new XAttribute("PlayerID", score.Player.ID),
                    new XAttribute("Title", score.Player.Title), new XAttribute("PhotoUrl", score.Player.PhotoUrl));
            }
            return element;
        }

        private string GetScores(string command, Dictionary<string, string> query)
        {
            Session session = OpenSession(query, "Game_Session");
            string board = Required(query, "Leaderboard_ID");
            IEnumerable<Score> scores = Ranked(board).Where(s => s.GameID == session.GameID);
            if (command == "Leaderboard.GetHighScores")
            {
                int range = Number(query, "Time_Range", 0);
                int days = range == 1 ? 1 : range == 2 ? 7 : 0;
                if (days > 0)
                {
                    scores = scores.Where(s => s.Time > DateTime.UtcNow.AddDays(-days));
                }
            }
            else if (command == "Leaderboard.GetPlayersScores")
            {
                bool byAccount = Required(query, "type") == "Account";
                var names = Required(query, byAccount ? "Account" : "Player_ID").Split(',');
                scores = scores.Where(s => s.Player != null && names.Contains(byAccount ? s.Player.Name : s.Player.ID, StringComparer.OrdinalIgnoreCase));
            }
            else
            {
                string id = Optional(query, "Player_ID");
                Account player = id != null ? ByID(id) : ByName(Required(query, "Account"));
                if (player == null)
                {
                    throw new ServiceException(UnknownPlayer, "Unknown player");
                }
                if (command == "Leaderboard.GetMyScores")
                {
                    scores = scores.Where(s => s.Player == player);
                }
                else
                {
                    scores = scores.Where(s => s.Player != null && s.Player != player && FollowState(player.ID, s.Player.ID) % 2 == 1);
                }
            }
            string sort = Optional(query, "Sort");
            if (sort != null && (sort == "0") != LowestFirst(board))
            {
                scores = scores.Reverse();
            }
            var list = scores.ToList();
            var page = list.Skip(Number(query, "Offset", 0)).Take(Number(query, "Size", 30)).ToList();
            return Xml("Leaderboard", new XAttribute("ID", board), new XElement("Pages", (list.Count + 29) / 30),
                new XElement("Scores", new XAttribute("Type", Board(board)[2]), new XAttribute("Size", page.Count),
                    page.Select(s => ScoreElement(s))));
        }

        private string SubmitScore(Dictionary<string, string> query)
        {
            Session session = OpenSession(query, "Game_Session");
            Account player = query.ContainsKey("Player_Ticket") ? ByTicket(query) : null;
            string anonymous = Required(query, "Anonymous");
            string board = Required(query, "Leaderboard_ID");
            string value = Required(query, "Score");
            string type = Board(board)[2];
            double order = 0;
            bool valid;
            switch (type)
            {
                case "Int":
                    int whole;
                    valid = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole);
                    order = whole;
                    break;
                case "Float":
                    valid = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out order);
                    break;
                default:
                    TimeSpan span;
                    valid = TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out span);
                    order = span.TotalSeconds;
                    break;
            }
            if (!valid)
            {
                throw new ServiceException(InvalidScore, "The score " + value + " is not of the leaderboard's type " + type);
            }
            var score = new Score { Board = board, GameID = session.GameID, Player = player, Anonymous = anonymous, Value = value, Order = order,
                Comment = Optional(query, "Comment") ?? "", Rating = Optional(query, "UserRating") ?? "0" };
            m_Scores.Add(score);
            XElement element = ScoreElement(score);
            element.Attribute("Type").Remove();
            element.Add(new XAttribute("type", player == null ? "Anonymous" : "Online"), new XAttribute("Comment", score.Comment),
                new XAttribute("UserRating", score.Rating));
            if (player != null)
            {
                element.Add(new XAttribute("Anonymous", anonymous));
            }
            return Xml("Leaderboard", new XAttribute("ID", board), element);
        }

        #endregion

        #region Achievements

        private string AwardAchievement(Dictionary<string, string> query)
        {
            Session session = OpenSession(query, "Game_Session");
            string[] achievement = AchievementByID(Required(query, "Achievement_ID"));
            Account player = query.ContainsKey("Player_Ticket") ? ByTicket(query) : null;
            string key = player == null ? Required(query, "Anonymous") : player.ID;
            if (query.ContainsKey("LeaderboardID"))
            {
                Board(query["LeaderboardID"]);
            }
            Award award = FindAward(session.GameID, achievement[0], key);
            if (award == null)
            {
                DateTime time;
                string given = Optional(query, "Time");
                award = new Award { GameID = session.GameID, AchievementID = achievement[0], PlayerKey = key,
                    GameScore = Optional(query, "GameScore"), Online = Optional(query, "IsOnline") == "True",
                    Time = given != null && DateTime.TryParse(given, CultureInfo.InvariantCulture, DateTimeStyles.None, out time) ? time : DateTime.UtcNow };
                m_Awards.Add(award);
            }
            return Xml("Result", AchievementElement(achievement, award), new XElement("Award", AwardAttributes(award)));
        }

        private string AchievementProfile(Dictionary<string, string> query)
        {
            string[] achievement = AchievementByID(Required(query, "Achievement_ID"));
            var profile = new XElement("Profile", new XAttribute("ID", achievement[0]), new XElement("Description", achievement[2]),
                new XElement("HowtoEarn", achievement[3]), new XElement("Point", achievement[4]));
            string sessionID = Optional(query, "Game_Session");
            Session session = sessionID == null ? null : m_Sessions.FirstOrDefault(s => s.ID == sessionID);
            string player = Optional(query, "Player_Id") ?? (session == null ? null : session.Anonymous);
            Award award = session == null ? null : FindAward(session.GameID, achievement[0], player);
            if (award != null)
            {
                profile.Add(new XElement("Award", AwardAttributes(award)));
            }
            return profile.ToString(SaveOptions.DisableFormatting);
        }

        #endregion

        #region Social networks

        private string GetProviders(Dictionary<string, string> query)
        {
            OpenSession(query, "Game_session");
            string member = Optional(query, "MemberId");
            Account account = member == null ? null : m_Accounts.FirstOrDefault(a => a.ID == member);
            return Xml("SNS", new XElement("ValidList", Providers.Select(p =>
            {
                var item = new XElement("Item", new XElement("ProviderId", p[0]), new XElement("Name", p[1]),
                    new XElement("Logo", Host + "/sns/" + p[0] + "/logo.png"), new XElement("LoginUrl", Host + "/sns/" + p[0] + "/login"),
                    new XElement("Url", "http://" + p[0] + ".example"));
                if (account != null && account.Provider == p[0])
                {
                    item.Add(new XElement("MemberId", account.ID), new XElement("TokenExpireTimeUTC", account.Created.AddDays(30).ToString("s", CultureInfo.InvariantCulture)),
                        new XElement("ExtensionType", "Login"), new XElement("CreateTime", account.Created.ToString("s", CultureInfo.InvariantCulture)));
                }
                return item;
            })));
        }

        /// <summary>
        /// A token from a provider's login page, "provider-anything", logs on the member that the
        /// token names, made on first use; the reply's Token keeps that logon for later sessions.
        /// </summary>
        private string SocialLogin(Dictionary<string, string> query)
        {
            Session session = OpenSession(query, "Game_Session");
            Required(query, "Anonymous");
            string token = Required(query, "Token");
            Account account;
            if (!m_Tokens.TryGetValue(token, out account))
            {
                string provider = Providers.Select(p => p[0]).FirstOrDefault(p => token.StartsWith(p + "-"));
                if (provider == null)
                {
                    throw new ServiceException(InvalidToken, "Invalid social token");
                }
                string name = provider + ":" + token.Substring(provider.Length + 1);
                account = ByName(name);
                if (account == null)
                {
                    account = new Account { ID = "P" + (++m_NextID), Name = name, Title = token.Substring(provider.Length + 1), Provider = provider };
                    m_Accounts.Add(account);
                }
            }
            string ticket = LogOn(session, account);
            string kept = Guid.NewGuid().ToString("N");
            m_Tokens[kept] = account;
            return Xml("LoginResult", new XElement("GameSession", new XAttribute("State", session.State), new XAttribute("Timeout", 1800)),
                new XElement("Owner", new XAttribute("ID", account.ID), new XAttribute("AccountName", account.Name),
                    new XAttribute("PlayerTicket", ticket), new XAttribute("Title", account.Title), new XAttribute("PhotoUrl", account.PhotoUrl)),
                new XElement("Token", kept));
        }

        #endregion
    }

    internal static class XElementExtensions
    {
        public static XElement WithAttributes(this XElement element, params XAttribute[] attributes)
        {
            element.Add(attributes);
            return element;
        }
    }
}
