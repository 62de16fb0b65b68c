/*
 * Shows the player's sprite and light only while enabled and hides both when disabled.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    public GameObject lightSource;
    public SpriteRenderer sr;

    void OnEnable()
    {
        sr.enabled = true;
        lightSource.SetActive (true);
    }

    void OnDisable()
    {
        sr.enabled = false;
        lightSource.SetActive (false);
    }
}
