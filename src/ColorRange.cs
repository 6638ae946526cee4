/*
 * Holds a min–max span together with the colour assigned to it, serializable.
 */
using System;
using UnityEngine;

[Serializable]
public struct ColorRange
{
    public float min;
    public float max;
    public Color color;
}
