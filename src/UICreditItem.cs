/*
 * Spins its transform each frame about Y and Z by random amounts, at most speed degrees per
 * second.
 */
using UnityEngine;

public class UICreditItem : MonoBehaviour
{
    public UILabel label;
    public float speed = 22f;
    
    Transform m_trans;

    void Awake()
    {
        m_trans = transform;
    }

    void Update()
    {
        m_trans.localEulerAngles += new Vector3(0f, Random.value * speed * Time.deltaTime, Random.value * speed * Time.deltaTime);
    }

}
