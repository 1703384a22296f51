/// <summary>
/// Immutable record pairing a community ID, a Facebook ID and a display name, set once by the
/// constructor.
/// </summary>
public class Friend
{
    string id_;
    string fb_id_;
    string name_;

    public Friend(string id, string fb_id, string name)
    {
        id_ = id;
        fb_id_ = fb_id;
        name_ = name;
    }

    public string CommunityID { get { return id_; } }
    public string FacebookID { get { return fb_id_; } }
    public string Name { get { return name_; } }

}
