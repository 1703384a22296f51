/*
 * Camera that returns to its scene pose whenever it is enabled. While rotate_ is set and a target
 * exists, it circles the target horizontally every frame. Awake records the pose, and OnEnable
 * restores it, so re-enabling resets the view.
 */
using UnityEngine;

public class FixedCamera : MonoBehaviour {

    private Vector3 fixed_pos_;
    private Quaternion  fixed_rot_;

    public bool rotate_ = false;
    public Transform target_;
    public float height_offset_ = 15;
    public float distance_ = 150;
    public float speed_ = 0.2f;
    
	// Use this for initialization
	void Awake () 
    {
        fixed_pos_ = transform.position;
        fixed_rot_ = transform.rotation;
        if(target_)
        {
            transform.LookAt(target_.position);
        }
	}
	
    void Start ()
    { }
    
	// Update is called once per frame
	void Update () 
    {
	    if(!rotate_ || target_ == null)
            return;
        
       Vector3 pos = target_.position;
       pos.y += height_offset_;
       // Sine on x and cosine on z trace a circle of radius distance_ at speed_ radians per second
       // of real time, which timeScale does not affect; at 0.2 one lap takes about 31 seconds.
       pos.x += (Mathf.Sin(Time.realtimeSinceStartup * speed_) * distance_);
       pos.z += (Mathf.Cos(Time.realtimeSinceStartup * speed_) * distance_);

       transform.position = pos;
       transform.LookAt(target_.position);
	}
    
    void OnEnable()
    {
        transform.position = fixed_pos_;
        transform.rotation = fixed_rot_;
        if(target_)
        {
            transform.LookAt(target_.position);
        }
    }
}
