/*
 * Drift-mode HUD that shows total points, points being added and the current multiplier, coloring
 * the multiplier by level.
 */
using UnityEngine;

public class DriftModeUI : GameModeUI
{

    public UILabel lbl_drift_points_;
    public UILabel lbl_adding_points_;
    public UILabel lbl_points_multi_;
    public UILabel debugUI;
    public UILabel countdown_;
    private Color orange = new Color(1f, 0.5f, 0f);
    public void setCurrentPoints(int current_total_, int current_accumulation, int multiplier, float multiplier_factor)
    {
        lbl_drift_points_.text = "Pts: " + current_total_;
        
        // The added-points label is blanked when nothing is accumulating.
        if (current_accumulation != 0)
        {
            lbl_adding_points_.text = "+ " + current_accumulation;
        }
        else
            lbl_adding_points_.text = string.Empty;

        lbl_points_multi_.text = "x"+multiplier;

            
        // Multipliers 1 to 4 map to white, yellow, orange and red; any other value keeps the
        // previous color.
        switch(multiplier)
        {
            case 1:lbl_points_multi_.color = Color.white;
                break;
            case 2:lbl_points_multi_.color = Color.yellow;
                break;
            case 3:lbl_points_multi_.color =orange;
                break;
            case 4:lbl_points_multi_.color = Color.red;
                break;

        }

        // The added-points label takes the multiplier's color, and multiplier_factor sets the
        // multiplier label's opacity.
        lbl_adding_points_.color = lbl_points_multi_.color;

        lbl_points_multi_.alpha = multiplier_factor;


    }
}
