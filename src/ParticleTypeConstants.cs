/*
 * Constants for one particle type as read from the table, with its loaded sprite, texture and
 * colour.
 */
using System;
using UnityEngine;
// ReSharper disable InconsistentNaming


[Serializable]
public class ParticleTypeConstants
{
    public string Type;
    public string FriendlyName;
    public Texture Texture;
    public Sprite Sprite;
    public Color Color;
    public float LeptonNumber;
    public float Mass;
    public float Charge;
}
