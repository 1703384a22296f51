// Stand-in for the Unity engine: the social platform API, where no user is signed in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		string userName { get; }
		string id { get; }
		void Authenticate(Action<bool> callback);
	}

	// Signing in always fails: there is no platform to sign in to.
	internal class LocalUser : ILocalUser
	{
		public bool authenticated { get { return false; } }
		public string userName { get { return ""; } }
		public string id { get { return "0"; } }
		public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		static readonly ILocalUser local_user_ = new LocalUser();
		public static ILocalUser localUser { get { return local_user_; } }
	}
}
