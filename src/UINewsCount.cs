/*
 * Badge that shows any nonzero count, negative ones included, and hides its whole GameObject when
 * the count is zero.
 */
using UnityEngine;

public class UINewsCount : MonoBehaviour
{
    public UILabel label;

    public int value
    {
        set
        {
            if (value != 0)
            {
                label.text = value.ToString();
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    void Awake()
    {

    }
}
