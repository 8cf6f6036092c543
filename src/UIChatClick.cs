/*
 * Turns a click on a chat link of the form "uid:name" into an onClick event with the uid and name;
 * "42:Player" gives uid 42 and name "Player".
 */
using UnityEngine;
using PriveRen;
using PriveRen.Network;

public class UIChatClick : MonoBehaviour
{
    public static event System.Action<int, string> onClick;

    public UILabel labelChat;

    void Awake()
    {
    }

    void OnClick()
    {
        string url = labelChat.GetUrlAtPosition(UICamera.lastWorldPosition);

        //  채팅 메시지 클릭
        if (!string.IsNullOrEmpty(url))
        {
            string[] array = url.Split(':');

            if (array.Length > 1)
            {
                if (onClick != null)
                {
                    // int.Parse throws if the part before the first colon is not a number.
                    int useruid = int.Parse(array[0]);
                    string name = array[1];

                    onClick(useruid, name);
                }
            }
        }
    }
}
