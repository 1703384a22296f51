using UnityEngine;

// ui element that follows an object of the game scene on the screen (e.g. the rival's picture over its vehicle)
public class AttachedUIObject : MonoBehaviour
{
    public Vector3 world_offset_ = Vector3.zero;    // offset to the object's position, e.g. above the vehicle

    protected Camera game_cam_;
    protected Camera ui_cam_;
    protected GameObject target_;

    public void Init(Camera game_cam, GameObject target)
    {
        game_cam_ = game_cam;
        target_ = target;

        GameSceneBase scene = SingletonManager.GameScene;
        if (scene && scene.ui_camera_)
            ui_cam_ = scene.ui_camera_.camera;

        UpdatePosition();
    }

    public void SetCamera(Camera game_cam)
    {
        game_cam_ = game_cam;
    }

    // called after the game camera has moved
    public void UpdatePosition()
    {
        if (game_cam_ == null || ui_cam_ == null || target_ == null)
            return;

        Vector3 view_pos = game_cam_.WorldToViewportPoint(target_.transform.position + world_offset_);
        transform.position = ui_cam_.ViewportToWorldPoint(new Vector3(view_pos.x, view_pos.y, 0));

        Vector3 local_pos = transform.localPosition;
        transform.localPosition = new Vector3(local_pos.x, local_pos.y, 0);
    }

    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
    }
}
