/*
 * A chat button that opens the chat box on click and shows a badge with the new chat count, hidden
 * at zero. OnEnable applies the current count right away.
 */
using UnityEngine;
using PriveRen;

public class UIChatButton : MonoBehaviour
{
	public GameObject	noticeObject;
	public UILabel		noticeCount;

	void Awake()
	{
	}

	void OnEnable()
	{
		GameChat.onNewUserChatTotalCount += OnNewChatEvent;
		OnNewChatEvent(GameChat.newUserChatCount);
	}

	void OnDisable()
	{
		GameChat.onNewUserChatTotalCount -= OnNewChatEvent;
	}

	void OnClick()
	{
		if(UISceneManager.popMgr != null)
		{
			UISceneManager.popMgr.OpenChatBox();
		}
	}

	void OnNewChatEvent(int count)
	{
		if(count > 0)
		{
			noticeCount.text = count.ToString();
			noticeObject.SetActive(true);
		}
		else
		{
			noticeObject.SetActive(false);
		}
	}
}
