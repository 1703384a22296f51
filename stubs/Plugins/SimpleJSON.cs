// Stand-in for the SimpleJSON library: the game only names its namespace in using directives.
namespace SimpleJSON
{
}
