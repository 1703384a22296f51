using System;
using UnityEngine;

/// <summary>
/// ScriptableObject.
/// Vehicle parameter range.
/// </summary>
public class VehicleParameterRange : ScriptableObject
{
	public ParameterRange[] paramiter_ranges_ = new ParameterRange[9]; //!< Parameter ranges (array of ParameterRange)

    // Make's sure every paramiter is within the bounds of its range
    public void Evaluate(ref float[] base_values_, ref float[] modification_factors_) //!< Make's sure every paramiter is within the bounds of its range
	{
		// Any length other than nine is corrected first. base_values_ and modification_factors_
		// are indexed up to the same nine entries.
		if( paramiter_ranges_.Length != 9 )
			resizeArray();

		for( uint i = 0; i < paramiter_ranges_.Length; ++i )
		{
			// min_value_ of -1, the default, means the range starts at 0. For example, max 10 with
			// factor 0.3 adds 3. Mathf.Lerp clamps the factor to [0,1].
			if( paramiter_ranges_[i].min_value_ == -1 )
				base_values_[ i ] += Mathf.Lerp( 0, paramiter_ranges_[ i ].max_value_, modification_factors_[ i ] );
			else
				base_values_[i] += paramiter_ranges_[i].Evaluate( modification_factors_[i] );
		}
	}

    public void resizeArray() //!< resizes paramiter_ranges_ array.
	{
		ParameterRange[] p_range = new ParameterRange[ 9 ];
		// Existing entries are kept up to nine, extras are dropped, and only newly added slots get
		// default ranges.
		Array.Copy( paramiter_ranges_, p_range, Math.Min( paramiter_ranges_.Length, p_range.Length ) );
		for( int i = paramiter_ranges_.Length; i < p_range.Length; ++i )
			p_range[ i ] = new ParameterRange();
		paramiter_ranges_ = p_range;
	}
}

[Serializable]
public class ParameterRange
{
	public float min_value_ = -1; //!< Min final value
	public float max_value_ = float.MaxValue; //!< Max final value

    public virtual float Evaluate(float factor) //!< Evaluates this object (returns result)
	{
		// For example, min 2 and max 10 at factor 0.5 gives 6. Factors outside [0,1] act as 0 or
		// 1.
		return Mathf.Lerp( min_value_, max_value_, factor );
	}
}
