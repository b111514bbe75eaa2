/*
 * The signed-in Play Games player as Unity's social API sees it: sign-in and friends go to the
 * platform it was made by, and the id and name are the platform's once signed in. There are no
 * friends, and the player is never marked underage.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Core.Android
{
	public class DALVEROPlayGamesLocalUser : ILocalUser
	{
		private readonly DALVEROPlayGamesPlatform platform;

		public DALVEROPlayGamesLocalUser(DALVEROPlayGamesPlatform platform)
		{
			this.platform = platform;
		}

		public void Authenticate(Action<bool> callback)
		{
			platform.Authenticate(callback);
		}

		public void LoadFriends(Action<bool> callback)
		{
			platform.LoadFriends(this, callback);
		}

		public IUserProfile[] friends
		{
			get
			{
				return new IUserProfile[0];
			}
		}

		public bool authenticated
		{
			get
			{
				return platform.IsAuthenticated();
			}
		}

		public bool underage
		{
			get
			{
				return false;
			}
		}

		public string userName
		{
			get
			{
				return authenticated ? platform.GetUserDisplayName() : string.Empty;
			}
		}

		public string id
		{
			get
			{
				return authenticated ? platform.GetUserId() : string.Empty;
			}
		}

		public bool isFriend
		{
			get
			{
				return false;
			}
		}

		public UserState state
		{
			get
			{
				return authenticated ? UserState.Online : UserState.Offline;
			}
		}

		public Texture2D image
		{
			get
			{
				return null;
			}
		}
	}
}
