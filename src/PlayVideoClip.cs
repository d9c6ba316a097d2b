/*
 * OnStart configures the video player to draw the opening clip from StreamingAssets over the
 * camera's near plane, fitted vertically and fully opaque. It then plays the clip. When the clip
 * ends, the assigned tutor is told through OnFinishIntro. The Tutor setter must be called before
 * playback finishes.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class PlayVideoClip : MonoBehaviour {

	[SerializeField] GameObject _camera;
	[SerializeField] private VideoPlayer videoPlayer;
    private AudioSource _source;
    private CutScene_Tutor tutor;
    public CutScene_Tutor Tutor { set { tutor = value; }}
    
	/// <summary>
	/// Subscribing in OnEnable and unsubscribing in OnDisable keeps one handler attached only while
	/// the component is enabled.
	/// </summary>
	void OnEnable() {
		videoPlayer.loopPointReached += EndReached;
	}
	
    void OnDisable() {
		videoPlayer.loopPointReached -= EndReached;
	}

	public void OnStart() 
    {
		_source = _camera.GetComponent<AudioSource>();		
		videoPlayer.playOnAwake = false;
		videoPlayer.renderMode = VideoRenderMode.CameraNearPlane;
		videoPlayer.aspectRatio = VideoAspectRatio.FitVertically;
		videoPlayer.targetCameraAlpha = 1.0F;
		// With looping off, loopPointReached fires once at the end of the clip.
		videoPlayer.isLooping = false;
		videoPlayer.url = Application.streamingAssetsPath + "/clip_OpeningCutscene.mp4";
		videoPlayer.Play();
    }

	void EndReached(VideoPlayer vp) {
		tutor.OnFinishIntro();
	}
}
