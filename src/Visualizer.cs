/*
 * Drives one or more LineRenderers as an audio visualizer for the assigned AudioSource. Each frame
 * it computes an RMS loudness from output samples and reads spectrum data. It builds a line from
 * half as many points as samples, whose heights chase decaying peaks, and adds a travelling sine
 * wobble scaled by a smoothed level, mCur. It also jitters the rotation, scrolls the texture, and
 * cross-fades an emission colour through colors at randomized intervals. ad must be set before the
 * first Update, and colors needs at least two entries.
 */
using UnityEngine;

public class Visualizer : MonoBehaviour {

    [System.Serializable]
    public class ColorFun
    {
        public Color[] colors = null;
        [HideInInspector]
        public Color startColor;
        [HideInInspector]
        public Color endColor;
        /// <summary>
        /// Index of the colour being faded towards.
        /// </summary>
        [HideInInspector]
        public int i = 0;
        [HideInInspector]
        public float nextTransition = 0;

        public float fadeTime = 3f;
        public float baseTransitionTime = 5f;
        public float transitionTimeVariance = 1f;
        [HideInInspector]
        public float brightness = 1f;
    }
    // options
    public int channel = 0;
    public float scale = 0.17f;
    public float yScale = 26f;
    public float scaleOffset = 2f;
    public float speedOffset = 8f;
    public float minSin = 0.05f;

    /// <summary>
    /// GetSpectrumData requires a power of two between 64 and 8192.
    /// </summary>
    public int numSamples = 128;
    public float sineFade = 200f;
    public float rotateSpeed = 22f;
    // components
    public AudioSource ad = null;
    public ColorFun colorFun;
    public LineRenderer[] renderers;
    // internal data
    private float[] fCur;
    private float[] fMax;
    private float[] spectrum;
    private float rmsValue = 0;
    private float[] volume;
    private float mMax = 0;
    private float mCur = 0;
    private Vector3 pos = Vector3.zero;
    private Transform m_trans = null;

    private Material[] mMaterial;
    private int updateSamples;
    private int i, k;
    private float sum = 0f;
    private float y2 = 0f;
    private float sc = 0;
    private float segval = 0;
    private float mDif = 0;

    void Awake()
    {
        m_trans = transform;
    }
    // Use this for initialization
    void Start () {
        // Only the lower half of the spectrum bins is drawn; 128 samples gives 64 line points.
        updateSamples = Mathf.FloorToInt(numSamples * 0.5f);
        // initialize components
        volume = new float[numSamples];
        spectrum = new float[numSamples];
        fCur = new float[updateSamples];
        fMax = new float[updateSamples];
        mMaterial = new Material[renderers.Length];
        for (int i = 0; i < renderers.Length;i++ )
        {
            renderers[i].positionCount = updateSamples;
            renderers[i].useWorldSpace = false;
            mMaterial[i] = renderers[i].material;
        }
        // initialize color fader!
        colorFun.startColor = Color.Lerp(Color.black, colorFun.colors[0], colorFun.brightness);
        colorFun.endColor = Color.Lerp(Color.black, colorFun.colors[1], colorFun.brightness);
        colorFun.i = 1;
        colorFun.nextTransition = Time.time + colorFun.baseTransitionTime + Random.value * colorFun.transitionTimeVariance;
        // initialize line renderers
        for (int i = 0; i < updateSamples; i++)
        {
            pos.x = scale * i;
            // The last point is pushed 400 units further along x; with scale 0.17 and 64 points it
            // lands near 410.7.
            if (i == updateSamples - 1) pos.x += 400f;
            for (int k = 0; k < renderers.Length; k++)
            {
                renderers[k].SetPosition(i, pos);
            }
        }
    }

    public void SetAudio(AudioSource _audio)
    {
        ad = _audio;
    }

    public void SetShow(bool bShow)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = bShow;
        }
    }

    public void SetBrightness(float value)
    {
        colorFun.brightness = value;

        // Recomputes both ends of the current fade at the new brightness; prev wraps to the last
        // colour when i is 0.
        int prev = colorFun.i > 0 ? colorFun.i - 1 : colorFun.colors.Length - 1;
        colorFun.startColor = Color.Lerp(Color.black, colorFun.colors[prev], colorFun.brightness);
        colorFun.endColor = Color.Lerp(Color.black, colorFun.colors[colorFun.i], colorFun.brightness);
    }
    // Update is called once per frame
    void Update () {
        // rotate the whole emitter
        m_trans.localEulerAngles += (new Vector3
            (0, Random.value*rotateSpeed * Time.deltaTime, Random.value * rotateSpeed * Time.deltaTime));
        // get spectrum and compute RMS
        ad.GetOutputData(volume, channel);
        sum = 0;
        for (i = 0; i < numSamples; i++) {
            sum += volume[i] * volume[i];
        }
        rmsValue = Mathf.Sqrt(sum / (float)numSamples);
        // The 0.3 floor keeps the line, wobble and scroll moving even in silence.
        rmsValue = Mathf.Max(rmsValue, 0.3f);
        ad.GetSpectrumData(spectrum, channel, FFTWindow.Rectangular);
        // mMax jumps up at once to a louder level; mCur moves toward it at 5 per second, held
        // within minSin to mMax. Once mCur reaches it, mMax decays by 1 per second.
        mMax = Mathf.Max(mMax,  rmsValue * 0.5f + spectrum[0] * 0.5f);
        mDif = Mathf.Sign(mMax - mCur);
        mCur = Mathf.Clamp(mCur + mDif * Time.deltaTime * 5, minSin, mMax);
        if (mCur >= mMax)
        {
            mMax -=  Time.deltaTime;
        }
        sc = Mathf.Sin(Time.time * speedOffset) * mCur * scaleOffset;
        // you may modify this part to change the line shape
        for (i = 0; i < updateSamples; i++) {
            pos.x = scale * i;
            if (i == updateSamples - 1) pos.x += 400f;
            // A bin value of 0.01 with RMS 0.3 and yScale 26 gives a target height of 0.156.
            pos.y = spectrum[i] * rmsValue * 2 * yScale;
            fMax[i] = Mathf.Max(fMax[i], pos.y);
            // fCur rises at 500 times RMS per second, or falls at 300 times RMS per second, but
            // never past fMax. fMax itself sinks 60 per second, so peaks settle back.
            if (fCur[i] > fMax[i])
            {
                fCur[i] = Mathf.Clamp(fCur[i] - Time.deltaTime*60 * rmsValue * 5, fMax[i], fCur[i]);
            }
            else
            {
                fCur[i] = Mathf.Clamp(fCur[i] + Time.deltaTime*100 * rmsValue * 5, fCur[i], fMax[i]);
            }
            fMax[i] -= Time.deltaTime * 60;
            pos.y = fCur[i];
            // The wobble weight falls linearly from 1 at the first point; with sineFade 200 it
            // would reach the 0.15 floor at point 170, and with 64 points it stays above 0.68.
            segval = (sineFade - i) / sineFade;
            segval = Mathf.Max(segval, 0.15f);
            y2 = Mathf.Sin(pos.x + Time.time * speedOffset) * (segval * sc);
            pos.y += y2;
            for (k = 0; k < renderers.Length; k++)
            {
                renderers[k].SetPosition(i, pos);
            }
        }

        // handle glow color transitioning/fading
        Color col = Color.Lerp(colorFun.startColor, colorFun.endColor, (Time.time - colorFun.nextTransition)/ colorFun.fadeTime);

        // The offset is read from the first material and written to all, keeping every line
        // scrolling in step.
        Vector2 offset = mMaterial[0].mainTextureOffset;
        offset.x -= Time.deltaTime * 20 * mCur;
        for (i = 0; i < renderers.Length; i++)
        {
            mMaterial[i].mainTextureOffset = offset;
            mMaterial[i].SetColor("_EmisColor", col);
        }
        // After the fade, the reached colour becomes the new start, the index advances with
        // wrap-around, and a new random wait is drawn.
        if (Time.time > colorFun.nextTransition + colorFun.fadeTime)
        {
            // select next transition and reset timing
            colorFun.startColor = Color.Lerp(Color.black, colorFun.colors[colorFun.i], colorFun.brightness);
            colorFun.i++;
            if (colorFun.i >= colorFun.colors.Length)
            {
                colorFun.i = 0;
            }
            colorFun.endColor = Color.Lerp(Color.black, colorFun.colors[colorFun.i], colorFun.brightness);
            colorFun.nextTransition = Time.time + colorFun.baseTransitionTime + Random.value * colorFun.transitionTimeVariance;
        }
	}
}
