using System.Collections.Generic;

// the result of the last race, shown on the rewards screen
public class LastResult {
	public bool won_;
	public int rank_;
	public float score_;
	public string score_txt_ = string.Empty;
	public string score_type_ = string.Empty;
	public int cash_won_;
	public int premium_collected_;
	public Dictionary<string, int> xp_won_ = new Dictionary<string, int>();	// xp per reason

	public int GetTotalXPWon() {
		int total = 0;
		foreach(KeyValuePair<string, int> xp in xp_won_) {
			total += xp.Value;
		}
		return total;
	}

	public void Clear() {
		won_ = false;
		rank_ = 0;
		score_ = 0f;
		score_txt_ = string.Empty;
		score_type_ = string.Empty;
		cash_won_ = 0;
		premium_collected_ = 0;
		xp_won_.Clear();
	}
}
