// Stand-in for Easy Movie Texture's MediaPlayerCtrl (no video here): plays nothing and reports the first frame at
// once, on the first frame that someone listens for it.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
	public delegate void VideoFirstFrameReady();

	public VideoFirstFrameReady OnVideoFirstFrameReady;

	private bool m_firstFrameReported;

	private void Update()
	{
		if (m_firstFrameReported || OnVideoFirstFrameReady == null)
			return;
		m_firstFrameReported = true;
		OnVideoFirstFrameReady();
	}
}
