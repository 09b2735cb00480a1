/*
 * Serializable description of one selectable track and its images.
 */
using System;
using UnityEngine;


[Serializable]
public class TrackCapsule
{
	public string Name;
	public string GrandPrixName;
	public Sprite TrackImage;
    public Sprite NonSelectImage;
	public string LevelName;
	public bool IsHidden;
}
