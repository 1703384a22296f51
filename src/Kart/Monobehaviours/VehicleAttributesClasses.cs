using System;
using UnityEngine;

/// <summary>
/// Vehicle parameter wrapper.
/// Holds an array of VehicleParameter.
/// </summary>
[Serializable]
public class VehicleParameterWrapper
{
	public VehicleParameter[] values_; //!< The wrapped vehicle parameters
}

/// <summary>
/// Vehicle parameter.
/// contains a ParameterID (enum), ModifyMethodType (enum), ModifyLinear and ModifyCurve whereby only one is used
/// depending on ModifyMethodType selection.
/// </summary>
[Serializable]
public class VehicleParameter
{
	/// <summary>
	/// Cast to int and used directly as an index into the nine-entry factor array.
	/// </summary>
	public ParameterID  param_id_; //!< The parameter ID (enum Vehicle.ParameterID)
	public ModifyMethodType mod_type_; //!< Contains how things will be modified. Linear or Curvular.
	public ModifyLinear linear_method_ = new ModifyLinear(); //!< This method uses linear interpolation.
	public ModifyCurve curve_method_ = new ModifyCurve(); //!< This method uses a curve to interpolate

	/// <summary>
	/// Returns one contribution, which the caller adds to the running factor and clamps.
	/// </summary>
	public float Evaluate(float attribute_value) //!< Evaluate this vehicle parameter.
	{
		switch( mod_type_ )
		{
		case ModifyMethodType.LINEAR:       return linear_method_.Evaluate( attribute_value );
		case ModifyMethodType.CURVE:        return curve_method_.Evaluate( attribute_value );
		// Any mod_type_ other than LINEAR or CURVE contributes nothing.
		default:                            return 0;
		}
	}
}

/// <summary>
/// Modify linear.
/// Contains a float value_ that is multiplied by the first passed factor "Evaluate(float factor)".
/// </summary>
[Serializable]
public class ModifyLinear
{
	public float value_ = 1f; //!< Factor that is multiplied by mod_factor in Evaluate().
    public float Evaluate(float factor) //!< Factor that is multiplied by factor and returned. (mod_factor)
	{
		// For example, value_ 0.5 with factor 0.6 gives 0.3. A negative value_ lowers the
		// parameter, and the caller clamps the sum at 0.
		return value_ * factor;
	}
}

/// <summary>
/// Similar to ModifyLinear just uses curves, not just a simple float multiplation.
/// </summary>
[Serializable]
public class ModifyCurve
{
	/// <summary>
	/// The default curve maps 0 to 0 and 1 to 1 in a straight line, so an untouched CURVE parameter
	/// matches LINEAR with value_ 1.
	/// </summary>
	public AnimationCurve value_ = AnimationCurve.Linear( 0f, 0f, 1f, 1f); //!< AnimationCurve that is evaluted in a self-describing manner.

    public float Evaluate(float factor) //!< Evaluates vehicle attributes (uses curve for value) and returns the result.
	{
		return value_.Evaluate( factor );
	}
}
