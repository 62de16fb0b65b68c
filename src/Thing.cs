/*
 * Serializable record that pairs a ThingId with its flags, a tint colour and two sprite indexes,
 * one for the side view and one for the view from above.
 */
using System;
using UnityEngine;

[Serializable]
public class Thing
{
    public ThingId   id;
    public ThingFlags flags;
    public Color     tint;
    public int       sideSpriteIdx;
    public int       aboveSpriteIdx;
    
    public Thing (ThingId id, int sideIdx, int aboveIdx, ThingFlags flags, Color tint)
    {
        this.id        = id;
        this.sideSpriteIdx   = sideIdx;
        this.aboveSpriteIdx  = aboveIdx;
        this.flags     = flags;
        this.tint      = tint;
    }
}
