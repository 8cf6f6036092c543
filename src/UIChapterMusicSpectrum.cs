using UnityEngine;

/// <summary>
/// Simple utility script that allows pulling sample data from an Audio Source.
/// </summary>
public class UIChapterMusicSpectrum : MonoBehaviour
{
	public float scaleOffset = 0f;
	public float yScale = 1f; // Base the Y value is multiplied by
	public float speedOffset = 8f; // Decay of Max Y

	public int widthMax = 500;

	public UIWidget[] spectrumWidget;
	private int numSamples;
	private float[] fCur, fMax;
	float rmsValue;

	AudioSource audioSource;
	float[] volume;

	float mMax, mCur;
	void Awake()
	{
		numSamples = spectrumWidget.Length;
	}

	void Start()
	{
		if (UIMainSceneManager.instance == null)
		{
			gameObject.SetActive(false);
			return;
		}

		volume = new float[numSamples];
		fCur = new float[numSamples];
		fMax = new float[numSamples];

		audioSource = UIMainSceneManager.instance.GetComponent<AudioSource>();
	}

	void Update()
	{
		audioSource.GetOutputData(volume, 0); // Get the audio data and save it in the array "samples"

		// rms Update
		float sum = 0;
		int i;
		for (i = 0; i < numSamples; i++)
		{ // adding up the squared values
			sum += volume[i] * volume[i] * audioSource.volume;
		}
		/// The rms equals the square root of the average value of the signal squared (mean squared)
		rmsValue = Mathf.Sqrt(sum / numSamples);
		rmsValue = Mathf.Max(rmsValue, 0);

		mMax = Mathf.Max(mMax, rmsValue);
		float plusMinus = Mathf.Sign(mMax - mCur);
		mCur = Mathf.Clamp(mCur + plusMinus * Time.deltaTime * 5, 0, mMax);

		for (int i2 = 0; i2 < numSamples; i2++)
		{
			// Find Y axis strength.
			float strength = rmsValue * yScale * (1f + volume[i2]);
			fMax[i2] = Mathf.Max(fMax[i2], strength);

			// Oscillate down the pieces
			if (fCur[i2] > fMax[i2])
			{
				fCur[i2] = Mathf.Clamp(fCur[i2] - Time.deltaTime * speedOffset * 60f * rmsValue * 5, fMax[i2], fCur[i2]);
			}
			else
			{
				fCur[i2] = Mathf.Clamp(fCur[i2] + Time.deltaTime * speedOffset * 120f * rmsValue * 5, fCur[i2], fMax[i2]);
			}

			fMax[i2] -= Time.deltaTime * 100 * speedOffset;

			strength = fCur[i2];

			spectrumWidget[i2].width = Mathf.Min(widthMax, (int)strength);
		}
	}
}
