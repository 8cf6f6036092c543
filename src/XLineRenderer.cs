using UnityEngine;

/// <summary>
/// The line of a long or slide note in the chart tool, in the older line API its caller uses
/// (SetVertexCount, SetWidth), kept on the LineRenderer of the same object.
/// </summary>
public class XLineRenderer : MonoBehaviour
{
	private LineRenderer m_line;

	private LineRenderer line
	{
		get
		{
			if (m_line == null)
			{
				m_line = GetComponent<LineRenderer>();
			}
			return m_line;
		}
	}

	public void SetVertexCount(int count)
	{
		line.positionCount = count;
	}

	public void SetPosition(int index, Vector3 position)
	{
		line.SetPosition(index, position);
	}

	public void SetWidth(float start, float end)
	{
		line.startWidth = start;
		line.endWidth = end;
	}
}
