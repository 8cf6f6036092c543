/*
 * Fills the stone buttons from the player's stones at init and coordinates them. A received
 * Silence stone locks every active button for the stone's duration. When one button starts its
 * cooldown after a use, each other active button gets a short shared cooldown.
 */
using UnityEngine;

public class UIPlayStone : MonoBehaviour
{
    public UIPlayStoneButton[] skillButton;

    /// <summary>
    /// Holds only the buttons that received a stone in OnInit; silence and the shared cooldown
    /// apply to these alone.
    /// </summary>
    private System.Collections.Generic.List<UIPlayStoneButton> m_activeButtons = new System.Collections.Generic.List<UIPlayStoneButton>(3);

    private void OnEnable()
    {
        UINoteManager.onInit += OnInit;

        PriveRen.PlayScore.onReceiveStoneEvent += OnReceiveStone;

        UIPlayStoneButton.onCoolTimeOnce += OnCoolTimeOnce;
    }

    private void OnDisable()
    {
        UINoteManager.onInit -= OnInit;

        PriveRen.PlayScore.onReceiveStoneEvent -= OnReceiveStone;

        UIPlayStoneButton.onCoolTimeOnce -= OnCoolTimeOnce;
    }

    private void OnInit()
    {
        // The same index selects both the button and the stone. For example, with 2 stones and 3
        // buttons, buttons 0 and 1 are set and button 2 is left untouched.
        for (int i = 0; i < skillButton.Length; ++i)
        {
            if (i < PriveRen.PlayInfo.playUser.stones.Count)
            {
                skillButton[i].SetStone(i, PriveRen.PlayInfo.playUser.stones[i], UIPlaySceneManager.instance.noteManager.playScore);
                m_activeButtons.Add(skillButton[i]);
            }
        }
    }

    private void OnReceiveStone(PriveRen.Stone stone)
    {
        if (stone.attribute == PriveRen.PrimaryAttribute.Silence)
        {
            for (int i = 0; i < m_activeButtons.Count; ++i)
            {
                m_activeButtons[i].SetCoolTimeForce(stone.duration);
            }
        }
    }

    private void OnCoolTimeOnce(UIPlayStoneButton button)
    {
        for (int i = 0; i < m_activeButtons.Count; ++i)
        {
            // The button that raised the event is skipped because it is already running its own
            // full cooldown.
            if (m_activeButtons[i] != button)
            {
                m_activeButtons[i].SetCoolTimeOnce();
            }
        }
    }
}
