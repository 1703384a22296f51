using UnityEngine;

//controls the selection and shape of a track section for instantiation
public class SectionPlacement:CustomMonoBehaviour {

  private Shader default_shader_;
  private static TrackEditor track_editor_=null;//track editor is needed for global editor values
  public void init(){
    // Takes the first active child dispatcher; without one, blocking is never reported.
    placement_blocking_triggers_=GetComponentInChildren<TriggerDispatcher>(false);//get all placement blocking triggers
    enablePlacementTriggers();
    getRenderableAndEditor();
  }
  private MeshRenderer track_renderable_;
  private bool getRenderableAndEditor(){
    track_renderable_=GetComponentInChildren<MeshRenderer>();
    if(track_renderable_)
       default_shader_=track_renderable_.renderer.material.shader;
    // The editor is held in a static field, so it is searched for only until one placement finds
    // it.
    if(!track_editor_)
      track_editor_=FindObjectOfType(typeof(TrackEditor)) as TrackEditor;
    return (track_renderable_&&track_editor_&&default_shader_);
  }
  private TriggerDispatcher placement_blocking_triggers_;
  private bool placement_is_blocked_,placement_is_selected_;

  //method enabling the  placement blocking triggers delegation
  private void enablePlacementTriggers(){
    if(!placement_blocking_triggers_) return;
    placement_blocking_triggers_.gameObject.SetActive(true);
    placement_blocking_triggers_.addTriggerEnterDelegate(placementBlocked);
    placement_blocking_triggers_.addTriggerExitDelegates(placementUnblocked);
  }
  //disables the placement blocking trigger channel
  private void disablePlacementTriggers(){
    if(!placement_blocking_triggers_) return;
    placement_blocking_triggers_.gameObject.SetActive(false);
    placement_blocking_triggers_.removeTriggerEnterDelegate(placementBlocked);
    placement_blocking_triggers_.removeTriggerExitDelegates(placementUnblocked);
  }

  //method which will be called when the trigger volume got  breached by another vehicle
  private void placementBlocked(TriggerDispatcher dispatcher,TriggerListener source,Collider collider){ 
    // Each enter adds one error and each exit takes one away, so the editor's count stays balanced
    // only if enters and exits pair up.
    if(track_editor_)
    track_editor_.addError(1);//error evaluation handling in the track editor
    placement_is_blocked_=true;
    updateColor();
  }
  //method which will be called when the trigger volume got left by the other vehicle
  private void placementUnblocked(TriggerDispatcher dispatcher,TriggerListener source,Collider collider){ 
    if(track_editor_)
      track_editor_.addError(-1);//error evaluation handling in the track editor
    placement_is_blocked_=false;
    updateColor();
  }

  //set placement selection flag and update the color
  public void setSelected(bool selected){
    placement_is_selected_=selected;
    updateColor();
  }

  //update the placement color depending on selection and blocking state
  private bool color_update_needed_=false;//this bool indicates wether an update color is needed or not
  private void updateColor(){
    // Stays set until setColorTint succeeds, so Update keeps calling this method until then.
    color_update_needed_=true;
    if(!track_editor_)//safety before wwe knwo
      return;
    // Being blocked takes priority over being selected.
    if(placement_is_blocked_)
      setColorTint(track_editor_.section_error_color_);
    else if(placement_is_selected_)
      setColorTint(track_editor_.section_selected_color_);
    else
      revertColorTint();
  }
  //method for calling the multiply material operation resulting in tinting the object with the specified color
  private void setColorTint(Color tint_color){
    if(!track_editor_||!track_renderable_)
      return;
    if(track_renderable_.renderer && track_renderable_.renderer.material && track_renderable_.renderer.material.shader)
    {
      // The shader is swapped on the renderer's own material instance before _TintColor is
      // written.
      track_renderable_.renderer.material.shader= track_editor_.selection_shader_;
      track_renderable_.renderer.material.SetColor("_TintColor",tint_color);//apply our tint color
      color_update_needed_=false;//disable color update
    }
  }
  //method for restoring the original color
  private void revertColorTint(){
    if(!track_renderable_||!track_editor_)
      return;
    // Restores the shader captured at init; the tint color written earlier stays on the material.
    track_renderable_.renderer.material.shader=default_shader_;
  }
  //method for removing the placed tracksection
  public void removePlacedTracksection(){
    // Moved far below the scene for the second that passes before the delayed destroy.
    transform.position=Vector3.up*-400.0f;
    TrackSection track_section = GetComponent<TrackSection>();
    // The section component is removed at once, while the object itself is destroyed one second
    // later.
    DestroyImmediate(track_section);//remove section script, otherwise there is an error collecting section points for the rough fill interpolation
    Destroy(gameObject,1.0f);//destroy the game object
  }
  // call the color update wenn needed
  void Update(){
    if(color_update_needed_)
    updateColor();

  }
}
