using System;
using UnityEngine;
using System.Collections;
using System.Threading.Tasks;
using Parse;


public class PushBehaviorScript : MonoBehaviour
{
#if UNITY_ANDROID
	public Parse.ParseObject current_installation_;
	private bool init_ = false;
	private bool token_sent_ = false; 
	private string user_id_ = string.Empty; 

	public bool IsInitialized {
		get {
			return this.init_;
		}
	}

	void Awake() {

	}

	void OnDestroy() {

	} 

	public void Init(string community_id)
	{
		StaticDbg.__LOG("PushBehaviorScript-Init " + community_id);
		if (community_id == string.Empty)
			return;
		init_ = true; 
		user_id_ = community_id; 
		if (PlayerPrefs.HasKey("currentInstallation")) {
			StaticDbg.__LOG("using existing installation obj");
			string objId = PlayerPrefs.GetString("currentInstallation");
			current_installation_ = ParseObject.CreateWithoutData("_Installation", objId); 
		}
        if(current_installation_ == null)
			ComponentSingleton<Platform>.Instance.RegisterForPushNotifications(onRemoteRegistration); 
	}

    void FixedUpdate()
    {
        if (this.init_ == false)
            return;
    }

	private void onRemoteRegistration(bool success, string token)
    {
		if(success == false || token_sent_)
			return;  
		token_sent_ = true; 
		StaticDbg.__LOG("onRemoteRegistration " + token);
		// save token
		StartCoroutine(saveInstallation(token)); 
	}

	IEnumerator saveInstallation(string token)
	{
		StaticDbg.__LOG("saveInstallation " + token);
		ParseObject obj = current_installation_ == null ? new ParseObject("_Installation") : current_installation_; 
		obj["deviceToken"] = token; 
		obj["appIdentifier"] = "com.example.speedway"; 
		obj["deviceType"] = "android"; 
		obj["pushType"] = "gcm"; 
		obj["timeZone"] = TimeZone.CurrentTimeZone.StandardName; 
		obj["appName"] = "Speedway Rivals"; 
		obj["appVersion"] = "1.2.0"; 
		obj["parseVersion"] = "1.3.0"; 
		obj["userName"] = user_id_; 
		obj["language"] = PlayerPrefs.HasKey("GameLanguage") ? PlayerPrefs.GetString("GameLanguage") : Application.systemLanguage.ToString(); 
		obj["location"] = SingletonManager.SaveGame != null ? SingletonManager.SaveGame.Nationality : string.Empty; 
		Task save_t = obj.SaveAsync(); 
		while(save_t.IsCompleted == false)
			yield return null; 
		if(save_t.Exception != null)
			StaticDbg.__LOG("Installation ex " + save_t.Exception.ToString()); 
		else if(obj.ObjectId != null){
			StaticDbg.__LOG("saved push installation " + obj.ObjectId );
			PlayerPrefs.SetString("currentInstallation", obj.ObjectId); 
		} 
	}
#else
	public bool IsInitialized {
		get {
			return false;
		}
	}
#endif 
}
