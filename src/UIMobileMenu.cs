/*
 * On start, loads scene index 1 if the user has already granted camera access. Otherwise it calls
 * RequestCameraPermission, and the permission callbacks load the scene on a grant or call it again
 * on either kind of denial.
 */
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.SceneManagement;

public class UIMobileMenu : MonoBehaviour
{
    internal void PermissionCallbacks_PermissionDeniedAndDontAskAgain(string permissionName)
    {
        RequestCameraPermission();
    }

    internal void PermissionCallbacks_PermissionGranted(string permissionName)
    {
        StartGame();
    }

    internal void PermissionCallbacks_PermissionDenied(string permissionName)
    {
        RequestCameraPermission();
    }

    private void RequestCameraPermission()
    {
    }

    private void StartGame()
    {
        SceneManager.LoadScene(1);
    }

    // Start is called before the first frame update
    void Start()
    {
        if (!Permission.HasUserAuthorizedPermission(Permission.Camera))
        {
            RequestCameraPermission();
        }
        else
        {
            StartGame();
        }
    }
}
