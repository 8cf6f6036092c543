/*
 * Flies a set of photo quads toward the camera, each textured with a friend picture from
 * PlayInfo.matchUser.friends, or defaultTexture when there are none. OnInit gives every PhotoItem
 * the default texture and the GetFriendImage callback. OnPlay starts all items, and each one loops
 * on its own: a random delay, a one-second flight, then a new position and texture. Once the
 * stone's duration has passed, OnUpdate asks every item to stop. It calls Stop only after every
 * item has finished its current flight.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXFriendly : UISkillFXBase
{
    public Texture defaultTexture;
    /// <summary>
    /// A single photo that runs on its own state machine. None waits out a negative curTime delay
    /// with the renderer hidden. Play lerps from z 5000 to z -300. Stop lets the current flight
    /// end. End is idle.
    /// </summary>
    [System.Serializable]
    public class PhotoItem
    {
        public delegate Texture OnGetTexture();
        enum State
        {
            None = 0,
            Play,
            Stop,
            End,
        }

        public MeshRenderer renderer;
        public OnGetTexture onGetTexture;

        /// <summary>
        /// Starts at End, so isPlaying is false until Play is called.
        /// </summary>
        private State state = State.End;
        private Transform transform;
        private float curTime;
        private float duration;
        private Vector3 from;
        private Vector3 to;

        public bool isPlaying {
            get {
                return !(state == State.End);
            }
        }

        /// <summary>
        /// Must be called before Update, because Update moves `transform`, which is only assigned
        /// here.
        /// </summary>
        public void Init(Texture tex) {
            transform = renderer.transform;
            renderer.material.mainTexture = tex;
        }

        public void Play() {
            // Integer Random.Range excludes its maximum, so x falls in -500..499 and y in
            // -360..359, with a fixed depth of -300.
            to = new Vector3(Random.Range(-500, 500), Random.Range(-360, 360), -300f);
            from = new Vector3(to.x, to.y, 5000f);
            duration = 1f;
            // A negative start time delays the first flight by up to one second, which staggers
            // the items.
            curTime = Random.Range(-1f, 0f);
            state = State.None;
            renderer.enabled = false;
            // Requires onGetTexture to be set, which OnInit does.
            renderer.material.mainTexture = onGetTexture();
        }

        public void Stop() {
            state = State.Stop;
        }

        public void Update() {
            curTime += Time.deltaTime;
            switch (state)
            {
                case State.None:
                    // Shows the renderer at the far point only once the delay has elapsed.
                    if (curTime >= 0f) {
                        state = State.Play;
                        renderer.enabled = true;
                        transform.localPosition = from;
                    }
                    break;
                case State.Play:
                    if (curTime < duration) {
                        transform.localPosition = Vector3.Lerp(from, to, curTime / duration);
                    } else {
                        renderer.enabled = false;
                        to = new Vector3(Random.Range(-500, 500), Random.Range(-360, 360), -300f);
                        from = new Vector3(to.x, to.y, 5000f);
                        // Later loops wait a shorter delay, up to half a second, and get a fresh
                        // texture.
                        curTime = Random.Range(-0.5f, 0f);
                        state = State.None;
                        renderer.material.mainTexture = onGetTexture();
                    }
                    break;
                case State.Stop:
                    // Vector3.Lerp clamps its factor. An item stopped while it is still delayed
                    // (negative curTime) therefore stays hidden at `from` until curTime reaches
                    // the duration, and then ends.
                    if (curTime < duration) {
                        transform.localPosition = Vector3.Lerp(from, to, curTime / duration);
                    }
                    else {
                        state = State.End;
                        renderer.enabled = false;
                    }
                    break;
            }
        }
    }

    public override PrimaryAttribute primaryAttr {
        get {
            return PrimaryAttribute.Friendly;
        }
    }

    public PhotoItem[] items;

    protected override void OnInit() {
        for (int i = 0; i < items.Length; ++i) {
            items[i].Init(defaultTexture);
            items[i].onGetTexture = GetFriendImage;
        }
    }

    protected override void OnReset() {
        m_audio.Play();
    }

    protected override void OnPlay(Stone stone, int value) {
        m_time = 0f;
        m_duration = stone.duration;
        m_playing = true;
        for (int i = 0; i < items.Length; ++i) {
            items[i].Play();
        }
    }

    /// <summary>
    /// Cycles through the friend textures round-robin. With 3 friends, the calls return indices 0,
    /// 1, 2, then 0 again. With a null or empty list it returns defaultTexture.
    /// </summary>
    Texture GetFriendImage() {
        if (PlayInfo.matchUser.friends != null && PlayInfo.matchUser.friends.Count > 0) {
            if (m_imageIndex >= PlayInfo.matchUser.friends.Count) {
                m_imageIndex = 0;
            }

            return PlayInfo.matchUser.friends[m_imageIndex++];
        }

        return defaultTexture;
    }

    protected override void OnUpdate() {
        m_time += Time.deltaTime;

        for (int i = 0; i < items.Length; ++i) {
            items[i].Update();
        }

        // On the first frame past the duration, this only signals the items to stop. On later
        // frames it waits until no item is still playing.
        if (m_time > m_duration) {
            if (m_playing) {
                m_playing = false;
                for (int i = 0; i < items.Length; ++i) {
                    items[i].Stop();
                }
            } else {
                for (int i = 0; i < items.Length; ++i) {
                    if (items[i].isPlaying) {
                        return;
                    }
                }

                Stop();
            }
        }
    }

    private float m_time;
    private float m_duration;
    private bool m_playing;
    private int m_imageIndex;
}
