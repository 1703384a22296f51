/*
 * Shows a short stack of rating lines for cornering. StartEvaluation begins watching a vehicle.
 * EndEvaluation pushes a rating for a final factor above 0.64, shifting older lines down one slot.
 * If the car detaches first, Update replaces the stack with a single red empty line. Lines are
 * removed from the history once their fade reaches zero.
 */
using UnityEngine;

public class CorneringEvaluator : MonoBehaviour
{
	public UIPanel panel_;
	public UILabel factor_;
	public CorneringEvaluatorEntryLine line_prefab_;
	public static float PERFECT_CORNER = 0.96f;
	public static float AWESOME_CORNER = 0.88f;
	public static float NICE_CORNER = 0.78f;
	public static float GOOD_CORNER = 0.6f;

	/// <summary>
	/// Slot 0 holds the newest line; the array length sets how many lines show at once.
	/// </summary>
	public CorneringEvaluatorEntryLine[] history_ = new CorneringEvaluatorEntryLine[3];

	SlotVehicle vehicle_;
	bool update_factor_;

	public void StartEvaluation(SlotVehicle vehicle)
	{
		vehicle_ = vehicle;
		update_factor_ = true;
		if (panel_)
		{
			panel_.alpha = 1.0f;
		}
		updateFactor(0.0f);
	}

	public void EndEvaluation(float final_factor)
	{
		// Only the first qualifying call per evaluation counts, since update_factor_ is cleared
		// right away.
		if (update_factor_ && final_factor > 0.64f)
		{
			update_factor_ = false;
			updateFactor(final_factor);

			int last_history_line = history_.Length - 1;

			// The oldest line is destroyed to make room before shifting.
			if (history_[last_history_line] != null)
			{
				Destroy(history_[last_history_line].gameObject);
				history_[last_history_line] = null;
			}

			// Each line moves one slot toward the end, leaving slot 0 for the new entry.
			for (int i = last_history_line; i > 0; i--)
			{
				if (history_[i - 1] != null)
				{
					history_[i] = history_[i - 1];
					history_[i].MoveUp(i);
				}
			}
			addHistoryEntry(final_factor);
			factor_.text = string.Empty;
		}
	}

	public void ClearEvaluation()
	{
		for (int i = 0; i < history_.Length; i++)
		{
			if (history_[i] != null)
			{
				Destroy(history_[i].gameObject);
				history_[i] = null;
			}
		}
		factor_.text = string.Empty;
	}

	void Update()
	{
		// Detaching mid-corner ends the evaluation: the top line is reused or created and shown
		// empty in red, and all older lines are removed.
		if (update_factor_ && vehicle_.current_state_ != CarState.ATTACHED)
		{
			update_factor_ = false;
			if (history_[0] == null)
			{
				addHistoryEntry(0.0f);
			}
			else
			{
				history_[0].ResetAlpha();
			}
			history_[0].label_.text = string.Empty;
			history_[0].label_.color = Color.red;
			
			for (int i = 1; i < history_.Length; i++)
			{
				if (history_[i] != null)
				{
					Destroy(history_[i].gameObject);
					history_[i] = null;
				}
			}
			factor_.text = string.Empty;
		}

		// Faded-out lines are destroyed and their slots set to null so later checks skip them.
		for (int i = 0; i < history_.Length; i++)
		{
			if (history_[i] != null && history_[i].label_.alpha <= 0.0f)
			{
				Destroy(history_[i].gameObject);
				history_[i] = null;
			}
		}

		if (!update_factor_)
			return;

		updateFactor(vehicle_.getFinalCornerFactor());
	}

	void addHistoryEntry(float factor)
	{
		CorneringEvaluatorEntryLine new_line = GameObject.Instantiate(line_prefab_) as CorneringEvaluatorEntryLine;
		Utils.SetChild(new_line.gameObject, this.transform);
		new_line.transform.localScale = line_prefab_.transform.localScale;
		NGUITools.SetActive(new_line.gameObject, true);

		// Because EndEvaluation needs more than 0.64, its lines are at least "Good"; the empty
		// label comes from the 0.0 entry made on detach. For example, 0.9 gives "Awesome".
		if (factor >= PERFECT_CORNER)
		{
			new_line.label_.text = "Perfect!";
			new_line.label_.color = Color.cyan;
		}
		else if (factor >= AWESOME_CORNER)
		{
			new_line.label_.text = "Awesome";
			new_line.label_.color = Color.white;
		}
		else if (factor >= NICE_CORNER)
		{
			new_line.label_.text = "Nice";
			new_line.label_.color = Color.white;
		}
		else if (factor >= GOOD_CORNER)
		{
			new_line.label_.text = "Good";
			new_line.label_.color = Color.white;
		}
		else
		{
			new_line.label_.text = string.Empty;
		}

		new_line.StartAnimations(factor_.transform.localPosition.y);
		history_[0] = new_line;
	}

	void updateFactor(float factor)
	{
	}
}
