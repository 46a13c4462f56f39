/*
 * On start, and also in edit mode, puts the text of the "version" asset in Resources into the
 * TextMeshPro label. If either is missing, the label is left unchanged.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class VersionText : MonoBehaviour
{
    private readonly string version = "2020-06-25 CASUAL";

    private void Start()
    {
        TextAsset ver = Resources.Load("version") as TextAsset;
        TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
        if (ver && text)
        {
            text.text = ver.text; ;
        }
    }
}
