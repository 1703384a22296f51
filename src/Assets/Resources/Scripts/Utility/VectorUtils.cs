/*
 * Static vector maths: an exact zero test, a cubic curve point between two control points, the
 * factor of a point projected onto a line, and the centre and per-axis extent of a transform's
 * children.
 */
using UnityEngine;

public static class VectorUtils
{
	/// <summary>
	/// The comparison is exact, so a component as small as 1e-7 counts as nonzero.
	/// </summary>
	public static bool isZero( Vector3 vec )
	{
		return vec.x == 0f && vec.y == 0f && vec.z == 0f;
	}
	
	public static Vector3 getHermitePoint( float factor, Vector3 p_0, Vector3 p_1, Vector3 p_2, Vector3 p_3 )
	{
		/* Calculate tangents */
		Vector3 T1 = ( p_2 - p_0 ) * 0.5f;
		Vector3 T2 = p_1 - p_2;
		Vector3 T1_plusT2 = T1 + T2;
		Vector3 T2_plusT3 = T1_plusT2 + T2 + ( p_3 - p_1 ) * 0.5f;
		Vector3 T2_plusT4 = T1_plusT2 + T2_plusT3;
		
		// Horner form of a cubic in factor. Factor 0 returns p_1 and factor 1 returns p_2; the
		// tangent is (p_2-p_0)/2 at p_1 and (p_3-p_1)/2 at p_2.
		return (((T2_plusT3 * factor - T2_plusT4) * factor + T1) * factor + p_1);
	}
	
	// https://github.com/libgdx/libgdx/blob/master/gdx/src/com/badlogic/gdx/math/Vector3.java
	public static float getLineFactorFromPoint( Vector3 test_position, Vector3 p_1, Vector3 p_2 )
	{
		Vector3 delta = p_2 - p_1;
		Vector3 v = test_position - p_1;
		
		float dotp = Vector3.Dot( delta, v );
		float d	= Vector3.Dot( delta, delta );
		
		// The result is not clamped: it is 0 at p_1 and 1 at p_2. For example, p_1=(0,0,0),
		// p_2=(2,0,0) and point (1,5,0) give 2/4 = 0.5. A segment shorter than 0.01 returns 1.
		if ( d < 0.0001f )
			return 1.0f;
		
		return dotp / d;
	}
	
	public static void getCenterAndMaxFromChildren( Transform parent, out Vector3 center, out Vector3 max_vec )
	{
		int children_count = parent.childCount;
		if ( children_count <= 0 )
		{
			center	= Vector3.zero;
			max_vec	= Vector3.zero;
			return;
		}
		
		Vector3 v = Vector3.zero;
		Vector3 result = Vector3.zero;
		Vector3 sum = Vector3.zero;
		for( int i = 0; i < children_count; ++i )
		{
			v = parent.GetChild( i ).position;
			sum += v;
		}
		
		center = sum / children_count;
		
		for( int i = 0; i < children_count; ++i )
		{
			v = parent.GetChild( i ).position - center;
			
			// Taking the absolute offset per axis makes max_vec the half-size of a world-space box
			// around center.
			result.x = Mathf.Max( result.x, v.x < 0f ? -v.x : v.x );
			result.y = Mathf.Max( result.y, v.y < 0f ? -v.y : v.y );
			result.z = Mathf.Max( result.z, v.z < 0f ? -v.z : v.z );
		}
		
		max_vec = result;
	}
}
