/*
 * Holds references to a cursor object and to sprites for grip, release and normal hand poses, set
 * in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICursor : MonoBehaviour
{
    private long userId;
    [Header("Cursor")]
    public GameObject cursor;
    public Sprite gripHandTexture;
    public Sprite releaseHandTexture;
    public Sprite normalHandGesture;

    void OnEnable()
    {
    }
}
