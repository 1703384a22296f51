/// <summary>
/// Holds a track's id and name, fixed at construction, and preview image bytes that can be set and
/// read later.
/// </summary>
public class TrackPreview
{
    private int id_;
    private string name_;

    private byte[] preview_picture_;

    public TrackPreview(int id, string name)
    {
        id_ = id;
        name_ = name;
    }

    public int ID
    {
        get { return id_; }
    }

    public string Name
    {
        get { return name_; }
    }

    public byte[] ImageData
    {
        get
        {
            return preview_picture_;
        }
        set
        {
            preview_picture_ = value;
        }
    }
}
