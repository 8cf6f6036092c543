/*
 * Unity component with a virtual OpenMode hook whose base body does nothing.
 */
using System;
using PriveRen;
using UnityEngine;
using PriveRen.Festival;
using PriveRen.Network;

public class UIContestMode : MonoBehaviour
{
	public virtual void	OpenMode(UIFestivalMode festivalMode, Action callback)
	{
	}
}
