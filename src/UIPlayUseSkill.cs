/*
 * Briefly shows the used stone's icon in place of the player photo. ActiveStone hides the photo,
 * sets the icon and replays the tween from the start. When the tween finishes, or Reset is called
 * while it shows, the photo returns and this object hides.
 */
using PriveRen;
using UnityEngine;

public class UIPlayUseSkill : MonoBehaviour {
    public GameObject photoObject;
    public SpriteRenderer stoneIcon;
    public UITweener tweener;

    void Awake() {
        tweener.enabled = false;
        tweener.AddOnFinished(OnTweenComplete);
    }

    public void Reset() {
        if (gameObject.activeSelf) {
            photoObject.SetActive(true);
            gameObject.SetActive(false);
        }
    }

    public void ActiveStone(Stone stone) {
        photoObject.SetActive(false);
        gameObject.SetActive(true);

        stoneIcon.sprite = UIPlaySceneManager.instance.stoneSprites.GetPrimary(stone.attribute);
        tweener.ResetToBeginning();
        tweener.PlayForward();
    }

    public void OnTweenComplete() {
        gameObject.SetActive(false);
        photoObject.SetActive(true);
    }
}
