/*
 * Value type that pairs a UI widget with a depth number.
 */
using UnityEngine;

public struct WidgetDescription
{
	public UIWidget 	widget_;
	public int 			depth_;

	public WidgetDescription(UIWidget widget,  int depth)
	{
		widget_ 	= widget;
		depth_ 		= depth;
	}
}
