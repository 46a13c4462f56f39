/*
 * Shows a points label with an optional star image; DestroyNotification removes the whole
 * notification object when called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PointNotification : MonoBehaviour
{
    [SerializeField] private TMP_Text notification;
    [SerializeField] private Image star;

    public void SetText(string points, bool image)
    {
        notification.text = points;
        star.gameObject.SetActive(image);
    }

    public void DestroyNotification()
    {
        Destroy(gameObject);
    }
}
