/*
 * Loads a Ready Player Me avatar from the URL typed into the input field and shows it in the
 * ReadyPlayerMe_0 slot of the character selection grid. LoadRender requests a 2D portrait and puts
 * it, with the URL, into the slot's icon. LoadAvatar loads the 3D model and adds a camera that
 * renders into the shared render texture, which becomes the icon image. Both act in completion
 * callbacks, so the slot only changes when loading finishes.
 */
using Mibelia;
using UnityEngine;
using TMPro;
using ReadyPlayerMe.AvatarLoader;

namespace ReadyPlayerMe
{
    public class GetAvatarFromRPM : MonoBehaviour
    {
        /// <summary>
        /// Set in LoadAvatar's callback to the last loaded model.
        /// </summary>
        GameObject avatar;
        public TMP_InputField input;
        public bool canspawn;
        public RuntimeAnimatorController multi;
        public RenderTexture texture;
        public UICharacterSelection characterSelection;
        // Start is called before the first frame update
        void Start()
        {

        }

        public void LoadRender()
        {
            string url = input.text;
            // Captured by the callback, so the icon keeps the URL this render was requested for.
            string avatarUrl = url;
            AvatarRenderLoader avatarLoader = new AvatarLoader.AvatarRenderLoader();
            avatarLoader.OnCompleted += (render) =>
            {
                // The grid child must be named ReadyPlayerMe_0; it is activated in case it was
                // hidden.
                GameObject child = characterSelection.gridLayout.transform.Find("ReadyPlayerMe_0").gameObject;
                child.SetActive(true);
                UICharacterIcon icon = child.GetComponent<UICharacterIcon>();
                icon.characterRawImage.texture = render;
                icon.characterUrl = avatarUrl;
            };
            avatarLoader.LoadRender(avatarUrl, AvatarRenderScene.Portrait, null, null);
        }

        public void LoadAvatar()
        {
            string url = input.text;
            AvatarObjectLoader avatarLoader = new AvatarLoader.AvatarObjectLoader(true);

            avatarLoader.OnCompleted += (_, args) =>
            {
                avatar = args.Avatar;

                // Placed at (0, 2, 2) and turned 180° around y with a 25° downward tilt, so it
                // looks back toward the origin from above head height.
                Camera avatarCamera = new GameObject("IconCamera")
                {
                    transform =
                        {
                            position = new Vector3(0f, 2f, 2f),
                            rotation = Quaternion.Euler(25, 180, 0)
                        }
                }.AddComponent<Camera>();
                // Renders into the shared texture every frame, so the icon shows the camera's live
                // view.
                avatarCamera.targetTexture = texture;
                avatarCamera.clearFlags = CameraClearFlags.SolidColor;
                avatarCamera.backgroundColor = Color.white;

                GameObject child = characterSelection.gridLayout.transform.Find("ReadyPlayerMe_0").gameObject;
                child.SetActive(true);
                UICharacterIcon icon = child.GetComponent<UICharacterIcon>();
                icon.characterRawImage.texture = texture;
            };
            avatarLoader.LoadAvatar(url);
            // Cleared as soon as the load is requested, before the callback runs.
            canspawn = false;
        }
    }
}
