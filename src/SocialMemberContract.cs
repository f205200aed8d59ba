/*
 * SocialMemberContract links a player to a social network provider. The constructor requires both
 * and throws ArgumentException when either is null. The login mode, member ID, token expiry time
 * and creation time are set afterwards. DateTime fields default to DateTime.MinValue until
 * assigned.
 */
using System;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    internal sealed partial class SocialMemberContract : ISNSContractClass
    {
        /// <summary>
        /// The exception message is only the parameter name, such as "provider".
        /// </summary>
        internal SocialMemberContract(SocialNetworkProvider provider, OnlinePlayer3 player)
        {
            if (provider == null)
            {
                throw new ArgumentException("provider");
            }
            if (player == null)
            {
                throw new ArgumentException("player");
            }
            this.Provider = provider;
            this.Player = player;
        }

        public SocialNetworkProvider Provider { get; set; }
        public OnlinePlayer3 Player { get; set; }
        public LoginMode Type { get; set; }

        internal string MemberId { get; set; }

        internal DateTime TokenExpireTimeUTC { get; set; }

        internal DateTime CreateTime { get; set; }
    }
}
