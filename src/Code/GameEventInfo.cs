// the event the player has selected to race next
public class GameEventInfo {
	public string selected_series_ = string.Empty;
	public string selected_cup_ = string.Empty;
	public EventConfig selected_event_;
	public AiConfig ai_config_;
	public float[] ai_upgrades_;
}
