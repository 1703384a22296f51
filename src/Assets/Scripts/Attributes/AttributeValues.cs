/*
 * Keeps one float per vehicle attribute, matched by index to a copy of the set's attribute array;
 * set sizes both arrays from the given set and zeroes every value.
 */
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
		int attribute_count = attributes.vehicle_attributes_.Length;
		this.attribute_ref_ = new VehicleAttributes[attribute_count];
		attributes.vehicle_attributes_.CopyTo(this.attribute_ref_, 0);
		this.attribute_values_ = new float[attribute_count];
		for (int i = 0; i < this.attribute_values_.Length; i++)
		{
			this.attribute_values_[i] = 0f;
		}
	}
}
