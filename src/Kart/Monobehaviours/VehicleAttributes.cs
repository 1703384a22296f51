using UnityEngine;

/// <summary>
/// Vehicle attribute set.
/// ScriptableObject class, an array of `VehicleAttributes`.
/// </summary>
public class VehicleAttributeSet : ScriptableObject
{
    public VehicleAttributes[] vehicle_attributes_; //!< An array of VehicleAttributes.

    /// <summary>
    /// attribute_values_ is read in step with vehicle_attributes_, so it needs at least as many
    /// entries. Each value is clamped to [0,1] before use.
    /// </summary>
    public void CalcParamFacotors(out float[] param_factors, ref float[] attribute_values_) //!< Calculates the parameter factors for this array of VehicleAttributes.
    {
        // Nine slots, one per parameter index. A param_id_ that casts to 9 or more falls outside
        // this array.
        param_factors = new float[ 9 ];
        for( uint i = 0; i < param_factors.Length; ++i )
            param_factors[ 0 ] = 0;
        for( uint i = 0; i < vehicle_attributes_.Length; ++i )
            vehicle_attributes_[ i ].Evaluate( Mathf.Clamp01( attribute_values_[ i ] ), ref param_factors );
    }
}

/// <summary>
/// Vehicle attributes.
/// ScriptableObject class that maps one attribute value onto several vehicle parameters.
/// </summary>
public class VehicleAttributes : ScriptableObject
{
    public VehicleParameterWrapper parameters_ = new VehicleParameterWrapper(); //!< The parameters this attribute modifies.

    public void Evaluate(float attribute_value, ref float[] param_factors) //!< Adds this attribute's contribution to each parameter factor, clamped to [0,1].
    {
        for( uint i = 0; i < parameters_.values_.Length; ++i )
        {
            int param_index = (int)parameters_.values_[ i ].param_id_;
            // The clamp applies after each addition, so order matters. Adding 0.8, 0.5, -0.4 gives
            // 1 then 0.6, while -0.4, 0.8, 0.5 gives 0, 0.8, then 1.
            param_factors[ param_index ] = Mathf.Clamp01( param_factors[ param_index ] + parameters_.values_[ i ].Evaluate( attribute_value ) );
        }
    }
}
