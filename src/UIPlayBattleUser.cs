/*
 * Draws a tug-of-war bar comparing the local player's score with the opponent's. After play
 * starts, a coroutine runs once per second. It reads the local score from the note manager's
 * PlayScore and compares it with user2P.Score. The gap becomes a target between 0 and 1 around the
 * 0.5 midpoint, and the coroutine flags the bar to move. Update then slides battelVS toward that
 * target, and onInit puts the bar back in the centre.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PriveRen;

public class UIPlayBattleUser : MonoBehaviour
{
	public UIPlayBattleUser1P		user1P;
	public UIPlayBattleUser2P		user2P;
	public UIPlayBattleVS			battelVS;
	
	/// <summary>
	/// Set by the coroutine when the target differs from the bar, and cleared by Update once the
	/// bar reaches the target.
	/// </summary>
	private bool	m_bSliderUpdate;
	private float	m_target;
	private bool	m_playing;
	
	private void Awake()
	{
	}
	
	private void Start()
	{
		battelVS.value = 0.5f;
	}
	
	private void OnEnable()
	{
		UINoteManager.onInit += OnInit;
		UINoteManager.onPlay += OnPlay;
		UINoteManager.onStop += OnStop;
	}
	
	private void OnDisable()
	{
		UINoteManager.onInit -= OnInit;
		UINoteManager.onPlay -= OnPlay;
		UINoteManager.onStop -= OnStop;
	}

	private void Update()
	{
		if(m_bSliderUpdate)
		{
			// The bar moves Time.deltaTime per frame, so a sweep across the whole bar takes about
			// one second, and it snaps to the target when it would pass it.
			if(battelVS.value < m_target)
			{
				battelVS.value += Time.deltaTime;
				if(battelVS.value >= m_target)
				{
					battelVS.value = m_target;
					m_bSliderUpdate = false;
				}
			}
			else if(battelVS.value > m_target)
			{
				battelVS.value -= Time.deltaTime;
				if(battelVS.value <= m_target)
				{
					battelVS.value = m_target;
					m_bSliderUpdate = false;
				}
			}
			else
			{
				m_bSliderUpdate = false;
			}
		}
	}
	
	private void OnInit()
	{
		m_target = 0.5f;
		battelVS.value = 0.5f;
		m_bSliderUpdate = false;
		m_playing = false;
	}
	
	private void OnPlay()
	{
		m_playing = true;
		StartCoroutine(UpdateScore());
	}
	
	private void OnStop()
	{
		m_playing = false;
	}
	
	private IEnumerator UpdateScore()
	{
		WaitForSeconds waitOneSec = new WaitForSeconds(1.0f);
		PlayScore playScore = UIPlaySceneManager.instance.noteManager.playScore;
		
		float noteScore = (float)playScore.GetDecideScore(NoteDecision.GREAT);
		// The gap that pushes the bar fully to one end is the GREAT score times a tenth of the
		// note count, e.g. GREAT 100 with 200 notes gives 100 * 20 = 2000.
		float scoreLength = noteScore * (PlayInfo.curMusic.noteTrack.noteCount * 0.1f);
		
		while(m_playing)
		{
			int score = playScore.nScore;
			float diff = Mathf.Abs(score - user2P.Score);
			
			// The clamp keeps the Lerp fraction within 0..1.
			if(diff > scoreLength)
			{
				diff = scoreLength;
			}
			
			// A tie or deficit moves the bar toward 0 and a lead moves it toward 1, e.g. a lead of
			// 500 out of 2000 gives Lerp(0.5, 1, 0.25) = 0.625.
			if(score <= user2P.Score)
			{
				m_target = Mathf.Lerp(0.5f, 0, diff / scoreLength);
			}
			else
			{
				m_target = Mathf.Lerp(0.5f, 1, diff / scoreLength);
			}
			
			if(!m_bSliderUpdate && battelVS.value != m_target)
			{
				m_bSliderUpdate = true;
			}
			
			yield return waitOneSec;
		}
	}
}
