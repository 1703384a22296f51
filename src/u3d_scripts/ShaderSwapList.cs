/*
 * A ScriptableObject asset listing from and to shader pairs for SceneManager's shader swap pass.
 */
using UnityEngine;

public class ShaderSwapList : ScriptableObject 
{
	public shaderSwap[] shader_swaps_;
}

[System.Serializable]
public class shaderSwap
{
	public Shader from_;
	public Shader to_;	
}
