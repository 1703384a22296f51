/// <summary>
/// Plain data record for one experience award: the starting level and XP, the XP added, the XP
/// needed for the next level, start and end percentage values, and a description text.
/// </summary>
public struct XPGain
{
	public XPGain(int lvl, int start_xp, int xp_add, int xp_to_next_lvl, float start_perc, float end_perc, string description )
	{
		start_lvl_ = lvl;
		start_xp_ = start_xp;
		xp_add_ = xp_add;
		xp_to_next_ = xp_to_next_lvl;
		start_perc_ = start_perc;
		end_perc_ = end_perc;
		
		xp_desc_ = description;
	}
	
	public int			start_lvl_;
	public int			start_xp_;
	public int			xp_add_;
	public int			xp_to_next_;
	public float		start_perc_;
	public float		end_perc_;
	public string		xp_desc_;
}
