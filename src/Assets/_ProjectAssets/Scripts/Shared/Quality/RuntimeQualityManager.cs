/*
 * Chooses a platform profile at startup and keeps Unity's quality level matched to device
 * performance. Start collects device properties, picks the first PlatformConfig asset whose
 * prototypes match (or the prototype-less fallback), applies it, sets a first level from a
 * fillrate estimate, then triggers SceneManager's material swaps. Update samples the frame rate,
 * builds a slow-time score and steps the level one at a time through SetQualityLevel, which
 * throttles changes and applies per-level overrides. The static instance_ lets scripts such as
 * CullPlatform read the chosen config.
 */
using UnityEngine;


[RequireComponent(typeof(SceneManager))]
public class RuntimeQualityManager : MonoBehaviour  {

	/// <summary>
	/// Set by whichever instance runs Start last and null before that, so readers such as
	/// CullPlatform check it.
	/// </summary>
	public static RuntimeQualityManager instance_; 

	//scene dependencies : 
	public SceneManager scene_manager_; 

	//core 
	public PlatformConfig current_platform_config_;
	public int current_frame_rate_ = 30;
	public int current_quality_level_ = 30; 

	public string[] current_configuration_settings_;

	//quality controller : 
	float frame_counter_ = 0;
	/// <summary>
	/// At 2.0 a sample covers half a second and the frame count is doubled to give frames per
	/// second.
	/// </summary>
	public float frame_rate_update_rate_ = 1.0f;  //number of times per second
	public float next_framerate_update_time_ = 0; 
	/// <summary>
	/// Starts at float.MaxValue so the initial SetQualityLevel call from Start is not throttled.
	/// </summary>
	public float time_since_last_quality_change_ = float.MaxValue; 
	/// <summary>
	/// Signed slow-time score: grows while the frame rate is under target minus tolerance and
	/// shrinks otherwise; passing plus or minus allowed_frame_delta_time_ changes the level.
	/// </summary>
	public float time_below_allowed_frame_delta_ = 0;
	public bool is_scene_loading_ = false; 

	//quality estimation algorithm : 
	public AnimationCurve shader_level_fillrate_ = Utils.ConstLinAnimationCurve(
		new Keyframe[4]{
	new Keyframe(0,1000), new Keyframe(10,1300), new Keyframe(20,2000), new Keyframe(30,3000)});

	public AnimationCurve cpu_count_fillrate_multi_ = Utils.ConstLinAnimationCurve(
		new Keyframe[3]{
	new Keyframe(0,1), new Keyframe(3,2), new Keyframe(6,3)
	});

	public AnimationCurve vrma_fillrate_multi_ = Utils.ConstLinAnimationCurve(
		new Keyframe[3]{
	new Keyframe(0,0.5F), new Keyframe(128,0.5F), new Keyframe(512,2)
	});

	/// <summary>
	/// The key for level n+1 is how many times the screen's required fillrate the device must
	/// exceed to go from level n to n+1.
	/// </summary>
	public AnimationCurve quality_level_fillrate_multi_ = Utils.ConstLinAnimationCurve(
		new Keyframe[6]{
			new Keyframe(0,5), new Keyframe(1,30), new Keyframe(2,80), 
			new Keyframe(3,130), new Keyframe(4,200), new Keyframe(5,320)
		});

	/// <summary>
	/// One-shot inspector triggers: Update toggles a global shader keyword from each and resets it
	/// to NONE; test drives REDIFY_ON, test2 drives CUBEMAP.
	/// </summary>
	public ShaderTest test = ShaderTest.NONE;
	public ShaderTest test2 = ShaderTest.NONE; 

	// Use this for initialization
	void Start () 
	{
		if(instance_ != null)
			StaticDbg.__LOG("RuntimeQualityManager already exsists!"); 
		instance_ = this; 
		scene_manager_ = gameObject.GetComponent<SceneManager>();  

		setupSystemConfigurationParams();
		// Update reads current_platform_config_ unchecked, so without a config the component
		// disables itself.
		if(findPlatformConfiguration() == false)
		{
			StaticDbg.__LOG("cannot find platform!"); 
			enabled = false;
			return; 
		}

		StaticDbg.__LOG("Current Platform Configuration("+current_platform_config_.name+")"); 

		// starting initial quality settings: 
		calculateInitialQualitySettings();
		current_quality_level_ = QualitySettings.GetQualityLevel();
		// start platform specific rendering setup : 
		if(scene_manager_)
			scene_manager_.ProcessPlatformMaterialSwaps();

		// start quality controller : 
		next_framerate_update_time_ = Time.realtimeSinceStartup + (1.0f/frame_rate_update_rate_);

	}

	void Update()
	{

		if(test == ShaderTest.Redify)
		{
			Shader.EnableKeyword("REDIFY_ON");
		}
		else if(test == ShaderTest.NoCubemap)
		{
			Shader.DisableKeyword("REDIFY_ON");
		}
		test = ShaderTest.NONE; 


		if(test2 == ShaderTest.Redify)
		{
			Shader.EnableKeyword("CUBEMAP");
		}
		else if(test2 == ShaderTest.NoCubemap)
		{
			Shader.DisableKeyword("CUBEMAP");
		}
		test2 = ShaderTest.NONE; 
		frame_counter_ += 1;
		time_since_last_quality_change_ += Time.deltaTime; 
		// While a scene loads the deadline moves forward each frame, so no sample is taken during
		// loading.
		if(scene_manager_.IsLoadingScene)
			next_framerate_update_time_ += Time.deltaTime;
		else if(Time.realtimeSinceStartup > next_framerate_update_time_)
		{
			current_frame_rate_ = (int)(frame_counter_ * frame_rate_update_rate_);
			frame_counter_ = 0; 
			if(current_platform_config_.enable_dynamic_quality_) 
			{
				// With target 30 and delta 5: at 20 fps the integer quotient 10/5 = 2 is capped at
				// 1, adding time past the deadline times 100; at 28 fps the else factor is 1 - 0.4
				// = 0.6, and at 30 or more it is 1.
				if(current_frame_rate_ < (current_platform_config_.target_frame_rate_ - current_platform_config_.quality_frame_delta_))
					time_below_allowed_frame_delta_ += (float)((Time.realtimeSinceStartup-next_framerate_update_time_) 
						* Mathf.Min(1, (current_platform_config_.target_frame_rate_ - current_frame_rate_)/current_platform_config_.quality_frame_delta_) * 100);
				else 
					time_below_allowed_frame_delta_ -= (float)((Time.realtimeSinceStartup - next_framerate_update_time_)
						* (1.0f - Mathf.Clamp01((float)(((float)current_platform_config_.target_frame_rate_ - (float)current_frame_rate_)/(float)current_platform_config_.quality_frame_delta_)))  * 100); 
				// A throttled call returns before resetting the score, so the drop happens on the
				// first sample after min_time_between_quality_changes_ has passed.
				if(time_below_allowed_frame_delta_ > (float)current_platform_config_.allowed_frame_delta_time_)
				{
					SetQualityLevel(current_quality_level_ - 1, false); 
				}

				// At the top level the raise is rejected by the range check but still resets the
				// score.
				if(current_platform_config_.upquality_allowed_ && time_below_allowed_frame_delta_ < -current_platform_config_.allowed_frame_delta_time_)
				{
					SetQualityLevel(current_quality_level_ + 1, false); 
				}
			}
			next_framerate_update_time_ = Time.realtimeSinceStartup + (1.0f/frame_rate_update_rate_);
		}
	}

	/// <summary>
	/// Builds one string per SystemConfigrationParams value so platformMatch can look up any
	/// property by casting item_id_ to an index.
	/// </summary>
	void setupSystemConfigurationParams()
	{
		// Sized from screenHeight, so that member must stay last in the enum for the writes below
		// and the debug loop to stay in bounds.
		current_configuration_settings_ = new string[(int)SystemConfigrationParams.screenHeight+1]; 
		current_configuration_settings_[(int)SystemConfigrationParams.operatingSystem] = SystemInfo.operatingSystem; 
		current_configuration_settings_[(int)SystemConfigrationParams.platform] = Application.platform.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.processorType] = SystemInfo.processorType;
		current_configuration_settings_[(int)SystemConfigrationParams.processorCount] = Mathf.Abs(SystemInfo.processorCount).ToString();
		current_configuration_settings_[(int)SystemConfigrationParams.systemMemorySize] = Mathf.Abs(SystemInfo.systemMemorySize).ToString();
		current_configuration_settings_[(int)SystemConfigrationParams.graphicsMemorySize] = SystemInfo.graphicsMemorySize.ToString();
		current_configuration_settings_[(int)SystemConfigrationParams.graphicsDeviceName] = SystemInfo.graphicsDeviceName; 
		current_configuration_settings_[(int)SystemConfigrationParams.graphicsDeviceVendor] = SystemInfo.graphicsDeviceVendor; 
		current_configuration_settings_[(int)SystemConfigrationParams.graphicsDeviceID] = SystemInfo.graphicsDeviceID.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.graphicsDeviceVendorID] = SystemInfo.graphicsDeviceVendorID.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.graphicsDeviceVersion] = SystemInfo.graphicsDeviceVersion; 
		current_configuration_settings_[(int)SystemConfigrationParams.graphicsShaderLevel] = SystemInfo.graphicsShaderLevel.ToString();
		current_configuration_settings_[(int)SystemConfigrationParams.graphicsPixelFillrate] = SystemInfo.graphicsPixelFillrate.ToString(); //<--- not sure if anyone is implemented pixel fill rate so i use custom estimation function. 
		current_configuration_settings_[(int)SystemConfigrationParams.supportsShadows] = SystemInfo.supportsShadows.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.supportsRenderTextures] = SystemInfo.supportsRenderTextures.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.supportsImageEffects] = SystemInfo.supportsImageEffects.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.supports3DTextures] = SystemInfo.supports3DTextures.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.supportsComputeShaders] = SystemInfo.supportsComputeShaders.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.supportsInstancing] = SystemInfo.supportsInstancing.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.supportedRenderTargetCount] = SystemInfo.supportedRenderTargetCount.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.npotSupport] = SystemInfo.npotSupport.ToString(); 
		
		current_configuration_settings_[(int)SystemConfigrationParams.deviceUniqueIdentifier] = SystemInfo.deviceUniqueIdentifier; 
		current_configuration_settings_[(int)SystemConfigrationParams.deviceName] = SystemInfo.deviceName; 
		current_configuration_settings_[(int)SystemConfigrationParams.deviceModel] = SystemInfo.deviceModel; 
		current_configuration_settings_[(int)SystemConfigrationParams.supportsAccelerometer] = SystemInfo.supportsAccelerometer.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.supportsGyroscope] = SystemInfo.supportsGyroscope.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.supportsLocationService] = SystemInfo.supportsLocationService.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.supportsVibration] = SystemInfo.supportsVibration.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.deviceType] = SystemInfo.deviceType.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.maxTextureSize] = SystemInfo.maxTextureSize.ToString(); 
		current_configuration_settings_[(int)SystemConfigrationParams.screenWidth] = Screen.width.ToString();
		current_configuration_settings_[(int)SystemConfigrationParams.screenHeight] = Screen.height.ToString();

		////print debug : 
		string current_configuration_print = "Current Configuration "; 
		for(int i = 0 ; i < current_configuration_settings_.Length; ++i)
		{
			SystemConfigrationParams item = (SystemConfigrationParams)i;
			current_configuration_print += " \n " + item + "(" + current_configuration_settings_[i] + ")"; 
		}
		StaticDbg.__LOG(current_configuration_print); 
	}

	/// <summary>
	/// Uses the reported pixel fillrate, or a curve estimate when it is zero or negative, and
	/// counts up levels while the fillrate beats the next level's requirement.
	/// </summary>
	void calculateInitialQualitySettings()
	{
		float system_fillrate = SystemInfo.graphicsPixelFillrate; 
		if(system_fillrate <= 0)
		{
			system_fillrate = shader_level_fillrate_.Evaluate(SystemInfo.graphicsShaderLevel); 
			system_fillrate = system_fillrate * cpu_count_fillrate_multi_.Evaluate(SystemInfo.processorCount);
			system_fillrate = system_fillrate * vrma_fillrate_multi_.Evaluate(SystemInfo.graphicsMemorySize); 
		}
		// At 1280x720 and 30 fps: (921600 + 120000) x 30 / 1000000 = 31.248.
		float init_pixel_fillrate = (Screen.width*Screen.height + 120000) * ((float)current_platform_config_.target_frame_rate_/1000000.0f); 
		int i = 0; 
		// With no reported fillrate, shader level 20, 3 processors and 128 graphics memory, the
		// estimate is 2000 x 2 x 0.5 = 2000; level 1 needs 937.44 and passes, level 2 needs
		// 2499.84 and fails, so level 1 is chosen.
		for(; i < current_platform_config_.max_quality_setting_ && 
		    system_fillrate > (init_pixel_fillrate * quality_level_fillrate_multi_.Evaluate(i+1)); ++i){
		}
		SetQualityLevel(i, true); 
	}

	void SetQualityLevel(int quality_level, bool apply_expensive_changes)
	{
		// Calls within min_time_between_quality_changes_ of the last change are dropped without
		// touching the score or timer.
		if(time_since_last_quality_change_ < current_platform_config_.min_time_between_quality_changes_)
			return; 

		// Out-of-range requests such as -1 change nothing here but still reset the score and
		// throttle timer.
		if(quality_level >=0 && quality_level <= current_platform_config_.max_quality_setting_)
		{
			QualitySettings.SetQualityLevel(quality_level, apply_expensive_changes); 
			if(current_platform_config_.custom_quality_!= null && current_platform_config_.custom_quality_.Length > quality_level &&
			   current_platform_config_.custom_quality_[quality_level]!= null)
				current_platform_config_.custom_quality_[quality_level].setCustomQualitySetting(); 

			current_quality_level_ = quality_level; 
			StaticDbg.__LOG("quality level set to : " + current_quality_level_ + "  " + QualitySettings.names[current_quality_level_]); 
		}
		time_below_allowed_frame_delta_ = 0; 
		time_since_last_quality_change_ = 0; 
	}

	/// <summary>
	/// A config with no prototypes becomes the fallback, and if several exist the last one loaded
	/// is kept.
	/// </summary>
	bool findPlatformConfiguration()
	{
		///list all platforms : 
		var currentPlatformPresets = Resources.LoadAll ("CompatibilityResources/Platforms", typeof(PlatformConfig));

		if (currentPlatformPresets == null) {
			StaticDbg.__LOG ("0 configs return"); 
			return false; 
		} 

		StaticDbg.__LOG (currentPlatformPresets.Length + " configs"); 

		PlatformConfig fallback_platform = null; 
		for(int i = 0 ; i < currentPlatformPresets.Length; ++i)
		{
			PlatformConfig c = currentPlatformPresets[i] as PlatformConfig; 
			if(c.platform_prototypes_ == null || c.platform_prototypes_.Length <= 0)
				fallback_platform = c; 
		}
		// A local with the field's name; the field is assigned only through
		// setPlatformConfiguration.
		PlatformConfig current_platform_config_ = fallback_platform; 
		// Non-fallback configs are tried in load order and the first match wins.
		for(int i = 0 ; i < currentPlatformPresets.Length; ++i)
		{
			PlatformConfig c = currentPlatformPresets[i] as PlatformConfig;
			if(c != fallback_platform && c.platformMatch(ref this.current_configuration_settings_)){
				current_platform_config_ = c; 
				break; 
			}
		}

		if(current_platform_config_ != null)
			setPlatformConfiguration(current_platform_config_);

		return current_platform_config_ != null; 
	}

	void setPlatformConfiguration(PlatformConfig config)
	{
		if(config == null)
			return; 

		current_platform_config_ = config; 
		if(current_platform_config_.custom_platform_controller_ != string.Empty)
		{
			//load controller root and attach it as child of platfomr selector : 
			GameObject platform_controller = Resources.Load(current_platform_config_.custom_platform_controller_, typeof(GameObject)) as GameObject; 
			if(platform_controller)
			{
				GameObject platform_controller_instance = Instantiate(platform_controller) as GameObject; 
				platform_controller_instance.transform.parent = transform; ;
				platform_controller_instance.name = current_platform_config_.name + " platform Controller ";
			}

		}
		Application.targetFrameRate = current_platform_config_.target_frame_rate_;
		// Clamps to the last defined quality level, so int.MaxValue with six levels becomes 5 and
		// later level choices stay within QualitySettings.names.
		current_platform_config_.max_quality_setting_ = Mathf.Min(current_platform_config_.max_quality_setting_, QualitySettings.names.Length-1);
	}

	/// <summary>
	/// These getters dereference the chosen config, so they need Start to have found one.
	/// </summary>
	public MaterialSwaplist getPlatformMaterialSwaps(out string swap_root)
	{
		swap_root = current_platform_config_.material_swaplist_root_;
		return current_platform_config_.material_swaps_; 
	}

	public ShaderSwapList getPlatformShaderSwaps()
	{
		return current_platform_config_.shader_swaps_; 
	}
}
