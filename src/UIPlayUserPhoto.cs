/*
 * Shows a player's avatar from an image key. An empty or colour key gives a bold initial on a
 * plain or tinted sprite. An "npc" key picks a sprite from npcSprite. Any other key is looked up
 * in PhotoManager and shown on the mesh, with a loading sprite until the texture arrives.
 */
using PriveRen;
using UnityEngine;

public class UIPlayUserPhoto : MonoBehaviour {
    // Use this for initialization
    public MeshRenderer photoRenderer;
    public SpriteRenderer defaultRenderer;
    public TextMesh textMesh;

    public Sprite loadingSprite;
    public Sprite colorSprite;
    public Sprite firstSprite;
    public Sprite[] npcSprite;

    string m_image;

    void Awake() {
        if (string.IsNullOrEmpty(m_image) ) {
            photoRenderer.gameObject.SetActive(false);
            defaultRenderer.enabled = true;
        }
    }

    public void SetImage(string image, string name) {
        // The same key returns early, so a repeated call neither redraws nor restarts a load.
        if (m_image == image) {
            return;
        }

        // 기본 상태로 되돌린다
        photoRenderer.gameObject.SetActive( false);

        m_image = image;
        if (string.IsNullOrEmpty(m_image) || PhotoColor.Contains(m_image)) {
            if (string.IsNullOrEmpty(m_image) || m_image == "color1") {
                defaultRenderer.sprite = firstSprite;
                defaultRenderer.color = Color.white;
            }
            else {
                defaultRenderer.sprite = colorSprite;
                defaultRenderer.color = PhotoColor.ToColor(m_image).top;
            }
            defaultRenderer.enabled = true;
            // Bold first letter of the upper-cased name, e.g. "abc" shows "A".
            textMesh.text = string.Format("<B>{0}</B>", name.ToUpper()[0]);
            textMesh.gameObject.SetActive(true);
        }
        else if (m_image.StartsWith("npc") && npcSprite.Length > 0) {
            int iNpcNum = 0;
            try {
                // The fourth character picks the sprite: "npc3" gives index 2. "npc" alone uses
                // "1" and gives 0. A non-digit makes Parse throw and also gives 0, and an
                // out-of-range index falls back to sprite 0.
                string strNpc = (m_image.Length >= 4) ? m_image[3].ToString() : "1";
                iNpcNum = int.Parse(strNpc) - 1;
            }
            catch {
                iNpcNum = 0;
            }

            if (iNpcNum >= 0 && iNpcNum < npcSprite.Length) {
                defaultRenderer.sprite = npcSprite[iNpcNum];
                defaultRenderer.color = Color.white;
            }
            else {
                defaultRenderer.sprite = npcSprite[0];
                defaultRenderer.color = Color.white;
            }

            defaultRenderer.enabled = true;
            textMesh.gameObject.SetActive(false);
        }
        else {
            Texture texture = PhotoManager.Find(m_image);
            if (texture != null) {
                OnTextureLoaded(null, texture);
            }
            else {
                defaultRenderer.sprite = loadingSprite;
                defaultRenderer.color = Color.white;
                defaultRenderer.enabled = true;
                // The loading sprite stays until OnTextureLoaded swaps in the texture.
                StartCoroutine(PhotoManager.Load(m_image, OnTextureLoaded));
            }
        }
    }

    void OnTextureLoaded(string url, Texture texture) {
        // Cached textures pass a null url; loaded ones must match the current key, so a late load
        // for an earlier image is dropped.
        if (texture != null && (url == null || url == m_image)) {
            photoRenderer.material.mainTexture = texture;
            photoRenderer.gameObject.SetActive(true);
            defaultRenderer.enabled = false;
        }
    }
}
