/*
 * Each click hides the current movie object and shows the next, wrapping to the first after the
 * last.
 */
using UnityEngine;

public class UIToggleMovie : MonoBehaviour
{
	public GameObject[] movies;

	int m_curMovie;

	void Start()
	{
		m_curMovie = 0;
		movies[m_curMovie].SetActive(true);
	}

	void OnClick()
	{
		movies[m_curMovie].SetActive(false);

		if(++m_curMovie >= movies.Length) m_curMovie = 0;

		movies[m_curMovie].SetActive(true);
	}
}
