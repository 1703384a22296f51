// Stand-in for outside code the game only names in using directives and never calls:
// com.torvatec.framework and trackManagerSetting.
namespace com.torvatec.framework
{
}

namespace trackManagerSetting
{
}
