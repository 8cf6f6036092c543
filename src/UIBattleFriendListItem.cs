/*
 * Displays one follower row with photo, name, grade and a status indicator, and raises a shared
 * static click event carrying the bound ItemData, which UIBattleFriendList listens to.
 */
using System;
using PriveRen;
using UnityEngine;

public class UIBattleFriendListItem : MonoBehaviour 
{
	public UIUserPhoto userPhoto;
	public UILabel userName;
	public UILabel userGrade;
	public GameObject onlineObject;
	public GameObject offlineObject;
	public GameObject playingObject;

	/// <summary>
	/// Static, so a single subscriber receives clicks from every row instance.
	/// </summary>
	public static event System.Action<UIBattleFriendList.ItemData> onClick;

	private UIBattleFriendList.ItemData m_data;

	void Awake()
	{

	}

	public void SetUser(UIBattleFriendList.ItemData data)
	{
		m_data = data;

		userPhoto.SetImage(data.image, data.name);
		userName.text = data.name;
		userGrade.text = data.grade;

		//data.status 0 : off, 1 : on, 2 : normal , 3 : hard
		onlineObject.SetActive(data.status == 1);
		offlineObject.SetActive(data.status == 0);
		playingObject.SetActive(data.status == 2 || data.status==3);
	}

	void OnClick()
	{
		// Only status 1 forwards the click; clicks on rows with any other status are ignored.
		if (m_data.status == 1 && onClick != null) {
			onClick(m_data);
		}
	}
}
