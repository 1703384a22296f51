// Stand-in for the Unity engine: the social platform API. The game only names its namespace (which a referenced
// assembly holds only with a type in it); nobody signs in here.
namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
	}
}
