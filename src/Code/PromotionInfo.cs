using System;

// the vehicle promotion which is currently running
public class PromotionInfo {
	public int vehicle_ = -1;
	public float xp_bonus_;
	public float price_reduction_;
	public bool uses_utc_time_;
	public DateTime until_;

	public TimeSpan EndsIn() {
		return uses_utc_time_ ? until_.Subtract(DateTime.UtcNow) : until_.Subtract(DateTime.Now);
	}
}
