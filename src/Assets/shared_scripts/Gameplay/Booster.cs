/*
 * Stores a booster's display strings, power-up type and prices as a ScriptableObject.
 * UpdateFromCSV overwrites price, premium price and loads per purchase from the first three CSV
 * values and ignores rows with fewer than three values.
 */
using UnityEngine;
using Parse;
using System;

public class Booster : ScriptableObject
{
	public string	name_ = string.Empty;
	public string	desc_ = string.Empty;
	public string	icon_ = string.Empty;

	public PowerUpTypes type_ = PowerUpTypes.PU_NONE;
	public bool active_ = false;
	public int	price_ = 0;
	public int	premiumprice_ = 0;
	public int loads_per_purchase_ = 0;

	public void UpdateFromCSV(string[] values)
	{
		if (values.Length < 3)
			return;

		this.price_ = Convert.ToInt32(values[0]);
		premiumprice_ = Convert.ToInt32(values[1]);
		loads_per_purchase_ = Convert.ToInt32(values[2]);

	}
}
