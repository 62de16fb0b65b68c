/*
 * Binds one ActionId to a key code and a modifier bitmask; the constants are single-bit flags
 * combined with |, e.g. Shift|Control is 0x03.
 */
using System;
using UnityEngine;

[Serializable]
public class KeyMap
{
    public const int None     = 0x00;
    public const int Shift    = 0x01;
    public const int Control  = 0x02;
    public const int Meta     = 0x04;
    public const int Modifier = 0x08;
    
    public ActionId actionId;
    public KeyCode  code; // An enum
    public int      mask; // Bitmask for the first key pressed.
    
    public KeyMap(ActionId id, KeyCode code, int mask)
    {
        this.actionId = id;
        this.code = code;
        this.mask = mask;
    }
}
