/*
 * Asset listing material swaps as pairs of source and destination material names.
 */
using UnityEngine;


[System.Serializable]
public class MaterialSwap
{
	public string src_material_ = string.Empty; 
	public string dst_material_ = string.Empty;
}

public class MaterialSwaplist : ScriptableObject {
	public MaterialSwap[] material_swap_list_; 
}
