/*
 * Stretches the attached UIWidget over the scene manager's transform once, at start-up. Each
 * enabled side is anchored to the matching edge: relative 0 for left and bottom, 1 for right and
 * top, plus that side's pixel offset. Each disabled side is detached. Nothing happens if no scene
 * manager exists yet. The width the widget ends up with is stored in rectWitdh.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class UISceneAnchorRect : MonoBehaviour 
{
	[System.Serializable]
	public class AnchorPoint
	{
		public bool enable = true;
		public int absolute = 0;
	}

	public AnchorPoint	left;
	public AnchorPoint	right;
	public AnchorPoint	bottom;
	public AnchorPoint	top;

	private void Start()
	{
		if(UISceneManager.instance != null)
		{
			UIWidget uiWidget = GetComponent<UIWidget>();

			Transform scnTran = UISceneManager.cachedTransform;

			if(left.enable == true)
			{
				uiWidget.leftAnchor.target		= scnTran;
				uiWidget.leftAnchor.relative	= 0f;
				uiWidget.leftAnchor.absolute	= left.absolute;
			}
			else
			{
				uiWidget.leftAnchor.target = null;
			}

			if(right.enable == true)
			{
				uiWidget.rightAnchor.target		= scnTran;
				uiWidget.rightAnchor.relative	= 1f;
				uiWidget.rightAnchor.absolute	= right.absolute;
			}
			else
			{
				uiWidget.rightAnchor.target = null;
			}

			if(bottom.enable == true)
			{
				uiWidget.bottomAnchor.target		= scnTran;
				uiWidget.bottomAnchor.relative		= 0f;
				uiWidget.bottomAnchor.absolute		= bottom.absolute;
			}
			else
			{
				uiWidget.bottomAnchor.target = null;
			}

			if(top.enable == true)
			{
				uiWidget.topAnchor.target		= scnTran;
				uiWidget.topAnchor.relative		= 1f;
				uiWidget.topAnchor.absolute		= top.absolute;
			}
			else
			{
				uiWidget.topAnchor.target = null;
			}

			// The anchors are rebuilt and applied right away, so the width read below reflects the
			// new targets rather than the widget's earlier size.
			uiWidget.ResetAnchors();
			uiWidget.UpdateAnchors();

			rectWitdh = uiWidget.width;
		}
	}

	/// <summary>
	/// Stays at zero until Start has run with a scene manager present.
	/// </summary>
	public float rectWitdh {get; set;}
}
