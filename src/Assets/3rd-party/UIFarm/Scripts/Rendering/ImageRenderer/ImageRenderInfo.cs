/*
 * Serializable bundle of render settings: a target RenderTexture, background and edge flags,
 * English and French names, an object to clone and a Canvas.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public struct ImageRenderInfo
{
    public RenderTexture       RenderTexture;
    public bool                WhiteBackground;
    public bool                DeleteWhiteEdges;
    public string              EnglishName;
    public string              FrenchName;
    public GameObject          ObjectToClone;
    public Canvas              Container;
}
