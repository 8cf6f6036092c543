/*
 * Shows a full-screen sprite flash with sound that lasts for a stone's duration. OnInit sizes the
 * sprite from the inherited screenSize, OnReset starts the audio, and OnUpdate calls Stop once the
 * elapsed time reaches the stone's duration.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXFlash : UISkillFXBase
{
    public SpriteRenderer spriteRenderer;

    public override PrimaryAttribute primaryAttr {
        get {
            return PrimaryAttribute.Flash;
        }
    }


    protected override void OnInit() {
        // The scale is 2 plus the number of sprite texture widths and heights that fit the screen.
        // For example, a 1280-wide screen over a 64-pixel texture gives an x scale of 22.
        spriteRenderer.transform.localScale = new Vector3(
            2f + screenSize.x / spriteRenderer.sprite.textureRect.width,
            2f + screenSize.y / spriteRenderer.sprite.textureRect.height,1f);
    }

    protected override void OnReset() {
        m_audio.Play();
    }

    protected override void OnPlay(Stone stone, int value) {
        m_time = 0f;
        m_duration = stone.duration;
    }

    protected override void OnUpdate() {
        m_time += Time.deltaTime;
        if (m_time >= m_duration) {
            Stop();
        }
    }

    /// <summary>
    /// Editor-only resize. It uses the sprite's bounds in world units and NGUI's pixel-size
    /// adjustment instead of the texture rect, so its result can differ from OnInit's.
    /// </summary>
    [ContextMenu("Resize SpriteRenderer")]
    private void ResizeSpriteRenderer() {
        UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(gameObject);
        Vector2 screenSize = NGUITools.screenSize;
        if (uiRoot != null) {
            screenSize = screenSize * uiRoot.GetPixelSizeAdjustment(Mathf.RoundToInt(screenSize.y));
        }

        spriteRenderer.transform.localScale = new Vector3(
            2f + screenSize.x / spriteRenderer.sprite.bounds.size.x,
            2f + screenSize.y / spriteRenderer.sprite.bounds.size.y, 1f);
    }

    private float m_time;
    private float m_duration;
}
