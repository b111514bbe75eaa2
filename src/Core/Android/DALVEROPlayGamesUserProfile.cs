/*
 * Implements IUserProfile with fixed values: an empty id and name, no image, not a friend, and
 * always Online, regardless of who is signed in.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Core.Android
{
    public class DALVEROPlayGamesUserProfile : IUserProfile
    {
        public DALVEROPlayGamesUserProfile()
        {
        }

        public string id { get { return string.Empty; } }
        public Texture2D image { get { return null; } }
        public bool isFriend { get { return false; } }
        public UserState state { get { return UserState.Online; } }
        public string userName { get { return string.Empty; } }
    }
}
