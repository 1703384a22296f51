// Stand-in for the HOTween tweening library: the game only names it in using directives
// (Holoville.HOTween, and the alias iTween = Holoville.HOTween.HOTween), never calls it.
namespace Holoville.HOTween
{
	public static class HOTween
	{
	}
}
