/*
 * Plays looping ambience, a one-shot swing and music, driven by triggers tagged "sound" whose
 * object name picks the action. Two looping sources alternate: each switch fades the old one out
 * and the new one in, and Update applies these fades every frame.
 */
using UnityEngine;

public class Sound : MonoBehaviour {
	public AudioClip[] clips;
	public AudioClip swing;
	public AudioClip bgm;
	
	AudioSource[] longSeAudioSrc = new AudioSource[2];
	AudioSource shortSeAudioSrc;
	AudioSource bgmAudioSrc;
	
	float[] fadeAmount = new float[2];
	bool[] fadeFlag = new bool[2];
	bool bgmFadeOutFlag;
	
	const int NumOfSwing = -2;
	const int NumOfNothing = -1;
	
	int currentSrc;
	
	void Awake () {
		longSeAudioSrc[0] = this.gameObject.AddComponent<AudioSource>();
        longSeAudioSrc[0].playOnAwake = false;  
        longSeAudioSrc[0].loop = true;        
		longSeAudioSrc[1] = this.gameObject.AddComponent<AudioSource>();
        longSeAudioSrc[1].playOnAwake = false;  
        longSeAudioSrc[1].loop = true;
		
		shortSeAudioSrc = this.gameObject.AddComponent<AudioSource>();
        shortSeAudioSrc.playOnAwake = false;    
		shortSeAudioSrc.volume = 1f;
		
		bgmAudioSrc = this.gameObject.AddComponent<AudioSource>();
        bgmAudioSrc.playOnAwake = false;    
		bgmAudioSrc.volume = 0.02f;
		bgmAudioSrc.loop = true;
		bgmAudioSrc.clip = bgm;
		
		fadeAmount[0] = 0;
		fadeAmount[1] = 0;
		fadeFlag[0] = false;
		fadeFlag[1] = false;
		bgmFadeOutFlag = false;
		
		// Starting from source 0 this switches to source 1, which gets clips[0] and is played in
		// Start.
		changeCurrentSrc();
		longSeAudioSrc[currentSrc].clip = clips[0];
	}
	// Use this for initialization
	void Start () {
		longSeAudioSrc[currentSrc].Play();
	}
	
	// Update is called once per frame
	void Update () {
		for(int i=0; i<2; i++) {
			// This sits inside the two-pass loop, so music drops 0.14 per second; from 0.5 that is
			// about 3.6 seconds.
			if(bgmFadeOutFlag) {
				bgmAudioSrc.volume -= 0.07f*Time.deltaTime;
				if(bgmAudioSrc.volume <= 0) {
					bgmAudioSrc.Stop();
					bgmFadeOutFlag = false;
				}
			}
			if(fadeFlag[i]) {
				longSeAudioSrc[i].volume += fadeAmount[i]*Time.deltaTime;
				if(longSeAudioSrc[i].volume < 0) {
					longSeAudioSrc[i].Stop();
					fadeFlag[i] = false;
				} else if(longSeAudioSrc[i].volume > 1) {
					fadeFlag[i] = false;
				}
			}
		}
	}
	void OnTriggerEnter(Collider col) {
		if(col.gameObject.tag == "sound") {
			if(col.gameObject.name == "bgm") {
				bgmAudioSrc.volume = 0.5f;
				bgmAudioSrc.Play();
			} else if(col.gameObject.name == "stopBgm") {
				bgmFadeOutFlag = true;
			} else if(col.gameObject.name == "swing") {
				shortSeAudioSrc.PlayOneShot(swing);
			} else if(col.gameObject.name == "stop") {
				changeCurrentSrc();
				longSeAudioSrc[currentSrc].clip = null;
			} else {
				int num;
				// Any other numeric name selects a clip by index, so an object named "2"
				// crossfades to clips[2].
				if (int.TryParse (col.gameObject.name, out num)) {
					changeCurrentSrc();
					longSeAudioSrc[currentSrc].clip = clips[num];
					longSeAudioSrc[currentSrc].Play();
				}
			}
		}
	}

	/// <summary>
	/// The outgoing source falls from full at 0.7 per second, about 1.4 s; the incoming one rises
	/// from silence at 0.1 per second, about 10 s to full.
	/// </summary>
	void changeCurrentSrc() {
		longSeAudioSrc[currentSrc].volume = 1;
		fadeAmount[currentSrc] = -0.7f;
		fadeFlag[currentSrc] = true;
		
		if(currentSrc == 0) {
			currentSrc = 1;
		} else {
			currentSrc = 0;
		}
		longSeAudioSrc[currentSrc].volume = 0;
		fadeAmount[currentSrc] = 0.1f;
		fadeFlag[currentSrc] = true;
	}
}
