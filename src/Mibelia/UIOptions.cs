/*
 * Fills the option selectors from the current config and PlayerPrefs when the menu is shown, and
 * writes the chosen values back in Apply. The window-mode selector has two entries that map to
 * stored values 0 and 3 by multiplying or dividing by 3. Those stored values are cast to Unity's
 * FullScreenMode, where 0 is ExclusiveFullScreen and 3 is Windowed. Apply also switches the
 * language by index, saves the chosen camera name and passes the cloud and tracking choices to the
 * PoseNetPoseDecoder found in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia {
	public class UIOptions : MonoBehaviour {
		public UIOptionSelector language;
		public UIOptionSelector windowMode;
		public UIOptionSelector cloud;
		public UIOptionSelector trackingType;
		public UIOptionSelector cameraSelection;

		void Awake() {

		}

		private void OnEnable() {
			if(LocalizationManager.instance != null){
				// Localized yes/no labels, set only when a LocalizationManager instance exists.
				string[] _windowMode =
					{
						LocalizationManager.instance.GetText("UI_YES"),
						LocalizationManager.instance.GetText("UI_NO")
				};
				windowMode.SetOptions(_windowMode);
			}

			if(JSONHandler.instance != null && JSONHandler.instance.currentConfig != null){
				language.SetSelection(LocalizationManager.instance.currentLanguageID);
				// -1 means no saved value. A saved 3 selects index 1, and any other saved value
				// selects index 0.
				int curWindowMode = PlayerPrefs.GetInt("MibevikWindowMode", -1);
				if(curWindowMode != -1)
					windowMode.SetSelection(curWindowMode == 3 ? 1 : 0);
                else
                    windowMode.SetSelection((int)JSONHandler.instance.currentConfig.GraphicsSettings.windowMode / 3);
                // For the cloud selector, index 0 means on and index 1 means off; Apply reads it
                // the same way.
                cloud.SetSelection(JSONHandler.instance.currentConfig.AdditionalSettings.cloudComputing ? 0 : 1);
                // Hide cloud option if the system graphics device isn't NVIDIA
                bool enableCloud = SystemInfo.graphicsDeviceVendor.ToLower() == "nvidia" && System.IO.File.Exists("posenet/posenet.exe");
				cloud.gameObject.SetActive(enableCloud);
				// Index 0 is full-body tracking and index 1 is laptop mode, matching how Apply
				// reads the selection.
				trackingType.SetSelection(JSONHandler.instance.currentConfig.AdditionalSettings.laptopMode ? 1 : 0);

                FindObjectOfType<PoseNetPoseDecoder>();
            }
		}

		public void Apply() {
			// Stores the raw selector index rather than a language name.
			PlayerPrefs.SetInt("MibevikLanguage", language.GetSelection());
			// Indices 0, 2 and any value outside 0..5 all select ENGLISH.
			switch(language.GetSelection()) {
				case 0:
					LocalizationManager.instance.ChangeLang("ENGLISH");
					break;
				case 1:
					LocalizationManager.instance.ChangeLang("FINNISH");
					break;
				case 2:
					LocalizationManager.instance.ChangeLang("ENGLISH");
					break;
				case 3:
					LocalizationManager.instance.ChangeLang("HEBREW");
					break;
				case 4:
					LocalizationManager.instance.ChangeLang("SPANISH");
					break;
				case 5:
					LocalizationManager.instance.ChangeLang("RUSSIAN");
					break;
				default:
					LocalizationManager.instance.ChangeLang("ENGLISH");
					break;
			}

			// Selection 0 stores 0 and selection 1 stores 3, the value OnEnable reads back.
			int wMode = windowMode.GetSelection() * 3;
			PlayerPrefs.SetInt("MibevikWindowMode", wMode);

			//Save the selected camera - does not take effect until the device is restarted
			string selectedCamera = cameraSelection.GetSelectionName();
			if (selectedCamera != null && selectedCamera.Length > 0) {
				PlayerPrefs.SetString("MibevikSelectedCameraName", selectedCamera);
			}

			// Only automatic resolution in windowed mode uses 90% of the current display size; for
			// example, 1920x1080 becomes a 1728x972 window. Every other case uses the config width
			// and height with the chosen mode.
			if(JSONHandler.instance.currentConfig.GraphicsSettings.autoResolution){
				// Default resolution
				if(wMode == 3){
					Screen.fullScreenMode = FullScreenMode.Windowed;
					Screen.SetResolution((int)(Screen.currentResolution.width * 0.9f), (int)(Screen.currentResolution.height * 0.9f), FullScreenMode.Windowed);
				}
				else{
					int width = JSONHandler.instance.currentConfig.GraphicsSettings.width;
					int height = JSONHandler.instance.currentConfig.GraphicsSettings.height;
					Screen.SetResolution(width, height, (FullScreenMode)wMode);
				}
			}
			else{
				// Non default resolution
				int width = JSONHandler.instance.currentConfig.GraphicsSettings.width;
				int height = JSONHandler.instance.currentConfig.GraphicsSettings.height;
				Screen.SetResolution(width, height, (FullScreenMode)wMode);
			}

			PoseNetPoseDecoder pd = FindObjectOfType<PoseNetPoseDecoder>();
			// Cloud computing is on when the cloud selection is 0, and full-body tracking is on
			// when the tracking selection is 0.
			pd.SetCloudComputing(cloud.GetSelection() == 0);
			pd.SetFullBodyTracking(trackingType.GetSelection() == 0);

            // Save player preferences
            PlayerPrefs.Save();
		}
	}
}
