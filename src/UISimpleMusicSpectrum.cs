/*
 * Animates a row of bars from the main scene's audio output. Each frame it reads one output sample
 * per bar and computes their RMS loudness, scaled by the source volume. Each bar's target width is
 * RMS × yScale × (1 + its own sample). Bars chase a decaying peak per bar, rising twice as fast as
 * they fall, and are capped at widthMax pixels.
 */
using UnityEngine;

public class UISimpleMusicSpectrum : MonoBehaviour
{

    #region 外部参数，调整频谱整体的表现
    //频谱柱的高度系数
    public float yScale = 1;
    //频谱更新时尽量忽略旧频谱
    public float speedOffset = 8;
    public float scaleOffset;
    //频谱个数
    private int numSamples;
    //定义widget的最大宽度
    public int widthMax = 500;

    #endregion

    //新采样数据存于此处
    float[] fCur;
    //用于较长延时检测旧频谱最大值
    float[] fMax;
    //采样数据的平均值
    private float rmsValue;
    //定义一个基础音量
    private float[] volume;
    #region 实现背景颜色随着歌曲声音大小变化
    //最大声音
    private float mMax;
    //当前采样值
    private float mCur;
    #endregion
    //获取音源
    private AudioSource audioSource;
    //频谱Widget数组
    public UIWidget[] spectrumWidget;
    // Use this for initialization
    void Awake()
    {
        // One sample is read per widget, so the bar count sets the size of the sample window.
        numSamples = spectrumWidget.Length;
    }

    void Start()
    {
        if (UIMainSceneManager.instance == null)
        {
            // Deactivating here keeps Update from running without an audio source.
            gameObject.SetActive(false);
            return;
        }

        volume = new float[numSamples];
        fCur = new float[numSamples];
        fMax = new float[numSamples];
        audioSource = UIMainSceneManager.instance.GetComponent<AudioSource>();
    }

    //采样数据并显示
    void Update()
    {
        //从音源获取采样数据,保存到volume数组
        audioSource.GetOutputData(volume, 0);
        int i;
        // Each square is multiplied by the source volume, so the RMS follows the volume setting; a
        // volume of 0.25 halves it.
        float sumVol = 0;
        for (i = 0; i < numSamples; i++)
        {
            sumVol += volume[i] * volume[i] * audioSource.volume;
        }
        //计算volume平均值
        rmsValue = Mathf.Sqrt(sumVol / numSamples);

        rmsValue = Mathf.Max(rmsValue, 0);


        #region  文字背景颜色随着音量的变化而变化
        //记录获得rmsValue的最大值
        mMax = Mathf.Max(mMax, rmsValue);
        float tempOffset = -1f;
        if (mMax - mCur >= 0)
            tempOffset = 1;
        mCur = Mathf.Clamp(mCur + tempOffset * Time.deltaTime * 5, 0, mMax);

        #endregion



        for (i = 0; i < numSamples; i++)
        {
            // Example: rmsValue 0.2, yScale 1000 and sample 0.5 give 300.
            float boardValue = rmsValue * yScale * (1 + volume[i]);
            //检测频谱数组中最大值
            fMax[i] = Mathf.Max(fMax[i], boardValue);

            if (fCur[i] > fMax[i])
            {
                // The falling speed is half the rising speed, and the clamp stops the bar at the
                // peak instead of passing it.
                fCur[i] = Mathf.Clamp(fCur[i] - Time.deltaTime * speedOffset * 60 * rmsValue * 5, fMax[i], fCur[i]);
            }
            else
            {
                // Example: deltaTime 0.016, speedOffset 8 and rmsValue 0.2 give a rise of 15.36
                // per frame.
                fCur[i] = Mathf.Clamp(fCur[i] + Time.deltaTime * speedOffset * 120 * rmsValue * 5, fCur[i], fMax[i]);
            }
            //给旧数据赋个最大值，超过时间后将会变小当总体数值变小后原来的最大值就变旧了不会显示出来了。
            fMax[i] -= Time.deltaTime * 100 * speedOffset;
            //给频谱数据赋值
            boardValue = fCur[i];
            //将频谱应用到widget宽度上
            spectrumWidget[i].width = Mathf.Min(widthMax, (int)boardValue);
        }

    }
}
