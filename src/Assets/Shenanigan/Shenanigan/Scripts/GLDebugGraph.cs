/*
 * Camera component that draws every graph in the static draw_graphs_ list after rendering. It uses
 * orthographic 0..1 coordinates and chains each graph's returned position into the next.
 */
using UnityEngine;
using System.Collections.Generic;

public class GLDebugGraph : MonoBehaviour {
	public Material lineMaterial;
	public Vector3 start_pos_ = new Vector3( .1f, 0.66f, 0.0f );

	private static GLDebugGraph instance_ = null;

	public static List<DebugGraph> draw_graphs_ = new List<DebugGraph>();

	public static void addDebugGraph( ref DebugGraph graph ) {
		draw_graphs_.Add( graph );
	}

	public static void removeDebugGraph( ref DebugGraph graph ) {
		draw_graphs_.Remove( graph );
	}

	void CreateLineMaterial() {
		// Builds a material from inline shader source only when none is assigned in the inspector.
		if ( !lineMaterial ) {
			// Simple colored shader with alpha blending for drawing lines.
			lineMaterial = new Material( "Shader \"Lines/Colored Blended\" {" +
                "SubShader { Pass { " +
				"    Blend SrcAlpha OneMinusSrcAlpha " +
				"    ZWrite Off Cull Off Fog { Mode Off } " +
				"    BindChannels {" +
				"      Bind \"vertex\", vertex Bind \"color\", color }" +
				"} } }" );
			lineMaterial.hideFlags = HideFlags.HideAndDontSave;
			lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
		}
	}

	void Start() {
		instance_ = this;
		CreateLineMaterial();
	}

	void Update() {

	}

	// Will be called after all regular rendering is done
	void OnPostRender() {

		Vector3 start_pos = start_pos_;

		GL.PushMatrix();
		lineMaterial.SetPass( 0 );
		// LoadOrtho maps 0..1 to the screen, matching DebugGraph's coordinates. All graphs share
		// one GL.LINES batch, so drawGraph must emit vertices in pairs.
		GL.LoadOrtho();

		GL.Begin( GL.LINES );
		for ( int i = 0; i < draw_graphs_.Count; i++ ) {
			start_pos = draw_graphs_[i].drawGraph( start_pos );
		}
		GL.End();
		GL.PopMatrix();
	}
}
