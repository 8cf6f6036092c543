/*
 * Option panel for a note-track tool. While the track plays, Update mirrors its time as mm:ss and
 * its playPosition on the slider. The play toggle either stops the track and remembers the time,
 * or restarts from that remembered time. Exit loads ToolScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class XToolOption : MonoBehaviour {

	public GameObject optionObject;
	public XPlayNoteTrack noteTrack;
	public UISlider sliderPlayTime;
	public UILabel labelPlayTime;
	public UILabel labelToggle;
	public UIToggle toggleAuto;

	float m_fCurTime;

	// Use this for initialization
	void Awake () 
	{
		optionObject.SetActive(false);
		labelPlayTime.text = "00:00";
		labelToggle.text = "STOP";
	}

	void Start () {
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( noteTrack.isPlaying )
		{
			// The cast applies before the division, so 125.7 s becomes 125 and shows 02:05.
			int min = (int)noteTrack.currentTime / 60;
			int sec = (int)noteTrack.currentTime % 60;
			labelPlayTime.text = string.Format( "{0:D2}:{1:D2}", min, sec );

			sliderPlayTime.value = noteTrack.playPosition;
		}	
	}

	public void OnButtonOption()
	{
		optionObject.SetActive( !optionObject.activeSelf );
	}

	public void OnButtonExit()
	{
		SceneManager.LoadScene( "ToolScene" );
	}

	public void OnTogglePlay()
	{
		if( UIToggle.current.value )
		{
			if( noteTrack.isPlaying )
			{
				m_fCurTime = noteTrack.currentTime;
				noteTrack.Stop();
				labelToggle.text = "PLAY";
			}
		}
		else
		{
			if( !noteTrack.isPlaying )
			{
				noteTrack.Play( m_fCurTime );
				labelToggle.text = "STOP";
			}
		}
	}

	public void OnToggleAuto()
	{
		noteTrack.auto = UIToggle.current.value;
	}

	public void OnSlideChange()
	{
		if( noteTrack.isPlaying )
			return;
		
		// Runs only while stopped: slider value 0.5 on a 180 s track sets the resume time to 90 s,
		// shown as 01:30.
		m_fCurTime = noteTrack.endTime * UIProgressBar.current.value;
		int iTime = (int)m_fCurTime;
		int min = iTime / 60;
		int sec = iTime % 60;
		labelPlayTime.text = string.Format( "{0:D2}:{1:D2}", min, sec );
	}
}
