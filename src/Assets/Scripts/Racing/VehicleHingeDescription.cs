/*
 * Captures a HingeJoint's anchor, axis, spring, limits, motor and break thresholds so they can
 * later be written onto the same or another joint: fromHingeJoint copies them out and toHingeJoint
 * copies them back in.
 */
using UnityEngine;

public class VehicleHingeDescription
{
	private Vector3 anchor = Vector3.zero;

	private Vector3 axis = Vector3.zero;

	private bool useSpring;

	private JointSpring spring;

	private bool useLimits;

	private JointLimits limits;

	private bool useMotor;

	private JointMotor motor;

	private float breakTorque;

	private float breakForce;

	public VehicleHingeDescription()
	{
	}

	public void fromHingeJoint(HingeJoint hinge_joint)
	{
		this.anchor = hinge_joint.anchor;
		this.axis = hinge_joint.axis;
		this.useSpring = hinge_joint.useSpring;
		this.spring = hinge_joint.spring;
		this.useLimits = hinge_joint.useLimits;
		this.limits = hinge_joint.limits;
		this.useMotor = hinge_joint.useMotor;
		this.motor = hinge_joint.motor;
		this.breakTorque = hinge_joint.breakTorque;
		this.breakForce = hinge_joint.breakForce;
	}

	/// <summary>
	/// Overwrites every captured property. If fromHingeJoint never ran, this applies a zero anchor
	/// and axis, default spring, limits and motor structs, and zero break thresholds.
	/// </summary>
	public void toHingeJoint(HingeJoint hinge_joint)
	{
		hinge_joint.anchor = this.anchor;
		hinge_joint.axis = this.axis;
		hinge_joint.useSpring = this.useSpring;
		hinge_joint.spring = this.spring;
		hinge_joint.useLimits = this.useLimits;
		hinge_joint.limits = this.limits;
		hinge_joint.useMotor = this.useMotor;
		hinge_joint.motor = this.motor;
		hinge_joint.breakTorque = this.breakTorque;
		hinge_joint.breakForce = this.breakForce;
	}
}
