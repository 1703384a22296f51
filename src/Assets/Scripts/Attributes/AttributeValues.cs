using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AttributeValues
{
	public float[] attribute_values_;

	public VehicleAttributes[] attribute_ref_;

	public AttributeValues()
	{
	}

	public void set(VehicleAttributeSet attributes)
	{
		int num = attributes.vehicle_attributes_.Length;
		this.attribute_ref_ = new VehicleAttributes[num];
		attributes.vehicle_attributes_.CopyTo(this.attribute_ref_, 0);
		this.attribute_values_ = new float[num];
		for (uint num2 = 0u; num2 < (long)this.attribute_values_.Length; num2 += 1u)
		{
			this.attribute_values_[(int)num2] = 0f;
		}
	}
}
