/*
 * Shows a user's photo, or a placeholder symbol instead. SetImage sorts the key into three cases.
 * An empty key or a PhotoColor key gives a coloured symbol with the name's first letter. An npc
 * prefix names a sprite to show directly. Anything else uses a texture cached by PhotoManager or
 * marks the component Prepare. Update turns Prepare into Loading and starts the download, and
 * OnTextureLoaded fades the result in and hides the symbol when the fade ends. Enable and disable
 * push interrupted loads back to Prepare so they restart.
 */
using UnityEngine;

public class UIUserPhoto : MonoBehaviour
{
    private const string DefaultSpriteName = "public_UserPhoto2";

    private enum Status
    {
        None,
        Prepare,
        Loading,
        Complete
    }

    [System.Serializable]
    public class Symbol
    {
        public UISprite sprite;
        public UILabel label;

        /// <summary>
        /// The getter reports only the sprite; the label shows only when enabled and holding text.
        /// </summary>
        public bool enabled
        {
            get { return sprite.enabled; }
            set
            {
                sprite.enabled = value;
                label.enabled = value && label.text != string.Empty;
            }
        }
    }

    public UITexture texPhoto;
    public Symbol symbol;


    public string image
    {
        get { return m_image; }
    }

    // Loaded, or nothing to load: a symbol, an npc sprite or a failed download
    public bool isComplete
    {
        get { return m_status == Status.Complete || m_status == Status.None;  }
    }

    private Status      m_status;
    private string      m_image = string.Empty;
    private TweenAlpha  m_tweener;
    private string      m_originSpriteName;

    private void Awake()
    {
        m_tweener = texPhoto.GetComponent<TweenAlpha>();

        if (m_tweener != null)
        {
            m_tweener.enabled = false;
            m_tweener.SetOnFinished(OnTweenComplete);
        }
    }

    private void OnEnable()
    {
        // OnDisable released the texture, so a completed photo is looked up in the cache again; if
        // it is no longer cached, the symbol returns and the image reloads.
        if(m_status == Status.Complete)
        {
            Texture oldTexture = PriveRen.PhotoManager.Find(m_image);

            if(oldTexture != null)
            {
                texPhoto.mainTexture = oldTexture;
                texPhoto.alpha = 1f;
                if(m_tweener != null)
                    m_tweener.enabled = false;          // 바로 해야 OnDisable에서 tween중에서 넘어가가지고 문제를 일으키지 않는다.
            }
            else
            {
                m_status = Status.Prepare;
                texPhoto.gameObject.SetActive(false);
                ClearSymbol();
                symbol.enabled = true;
            }
        }
        else if(m_status == Status.Loading)
        {
            m_status = Status.Prepare;
        }
    }

    private void OnDisable()
    {
        // Prepare makes Update request the image again once the component runs again.
        if(m_status == Status.Loading)
        {
            m_status = Status.Prepare;
        }

        texPhoto.mainTexture = null;    // 요거 중요하다. 같은 UIPanel에 있는 해당 텍스쳐가 메모리 변경이 되지 않으면 제대로 리턴하질 않는다. NGUI버그?!
    }

    private void Update()
    {
        // Each Prepare produces exactly one request, and Update only runs while enabled.
        if(m_status == Status.Prepare)
        {
            m_status = Status.Loading;
            StartCoroutine(PriveRen.PhotoManager.Load(m_image, OnTextureLoaded));
        }
    }

    public void SetImage(string image, string userName)
    {
        // Captured on the first call only, so the symbol sprite can be restored after ClearSymbol
        // or the npc branch replace it.
        if(m_originSpriteName == null)
        {
            m_originSpriteName = symbol.sprite.spriteName;
        }

        if(image == null)
        {
            m_image = string.Empty;
        }
        else
        {
            m_image = image;
        }

        // Emptiness is tested on the raw argument, so null and empty both take this branch;
        // SetSymbol also receives the raw argument.
        if(string.IsNullOrEmpty(image) || PriveRen.PhotoColor.Contains(m_image) == true)
		{
			m_status = Status.None;
			texPhoto.mainTexture = null;
			texPhoto.gameObject.SetActive(false);
			SetSymbol(image, userName);
			symbol.enabled = true;
        }
        else if (m_image.StartsWith("npc") == true)
        {
            m_status = Status.None;
            texPhoto.mainTexture = null;
            texPhoto.gameObject.SetActive(false);

            symbol.sprite.gradientTop = Color.white;
            symbol.sprite.gradientBottom = Color.white;
            // The image key itself is used as the sprite name.
            symbol.sprite.spriteName = m_image;
            symbol.label.text = string.Empty;
            symbol.label.enabled = false;
            symbol.enabled = true;
        }
		else
		{
            Texture oldTexture = PriveRen.PhotoManager.Find(image);

			// A cache hit is shown at full alpha with no fade; a miss shows the default symbol
			// until the download finishes.
			if(oldTexture != null)
			{
				m_status = Status.Complete;
				texPhoto.mainTexture = oldTexture;
                texPhoto.gameObject.SetActive(true);
                texPhoto.alpha = 1f;
                if (m_tweener != null)
                    m_tweener.enabled = false;          // 바로 해야 OnDisable에서 tween중에서 넘어가가지고 문제를 일으키지 않는다.

                ClearSymbol();
                symbol.enabled = false;
			}
			else
			{
				m_status = Status.Prepare;
				texPhoto.mainTexture = null;
                texPhoto.gameObject.SetActive(false);
                ClearSymbol();
                symbol.enabled = true;
            }
        }
    }

    private void SetSymbol(string image, string name)
    {
        PriveRen.PhotoColor.SpriteColor color = PriveRen.PhotoColor.ToColor(image);

        symbol.sprite.gradientTop = color.top;
        symbol.sprite.gradientBottom = color.bottom;
        symbol.sprite.spriteName = m_originSpriteName;

        if (string.IsNullOrEmpty(name) == true)
        {
            symbol.label.text = string.Empty;
            symbol.label.enabled = false;
        }
        else
        {
            // Only the first character is shown, in bold NGUI markup; a name "abc" becomes "[b]a".
            symbol.label.text = string.Format("[b]{0}", name[0]);

            // The label turns on only if the sprite is already visible; SetImage then sets
            // symbol.enabled, which recomputes it.
            if (symbol.sprite.enabled == true)
            {
                symbol.label.enabled = true;
            }
        }
    }

    private void ClearSymbol()
    {
        symbol.sprite.gradientTop = Color.white;
        symbol.sprite.gradientBottom = Color.white;
        symbol.sprite.spriteName = DefaultSpriteName;
        symbol.label.text = string.Empty;
    }

    private void OnTextureLoaded(string url, Texture texture)
    {
        // Drops callbacks for an image that has since been replaced, and any arriving after the
        // status has left Loading.
        if(m_image.Equals(url) == true)
        {
            if(m_status == Status.Loading)
            {
                if(texture != null)
                {
                    m_status = Status.Complete;
                    texPhoto.mainTexture = texture;
                    // The photo starts transparent over the symbol; the tween's finish callback
                    // hides the symbol once the photo is faded in.
                    texPhoto.alpha = 0f;
                    texPhoto.gameObject.SetActive(true);

                    if(m_tweener != null)
                    {
                        m_tweener.ResetToBeginning();
                        m_tweener.PlayForward();
                    }
                }
                else
                {
                    Debug.Log("load failed " + url);
                    // A failed download counts as complete through isComplete: the symbol stays
                    // visible and nothing retries.
                    m_status = Status.None;
                }
            }
        }
    }

    private void OnTweenComplete()
    {
        symbol.enabled = false;
    }
}
