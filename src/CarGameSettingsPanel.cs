/*
 * Loads control type, control sensitivity and drive mode from PlayerPrefs, shows them on the
 * panel's toggles, slider and scrollbar, and writes them back when saved. Awake publishes the
 * instance through the static field and reads the prefs, and showSettingsPanel reloads them each
 * time the panel opens. saveSettings reads the UI back, persists all three values, then notifies
 * MobileInput and the selected car before closing. Drive mode changes only through the race and
 * drift buttons.
 */
using UnityEngine;
using UnityEngine.UI;
public class CarGameSettingsPanel : MonoBehaviour
	{
		public static CarGameSettingsPanel ins;
		int controlType;
		float controlSensitivity;
		/// <summary>
		/// Kept in 0..10 in steps of 2 by the race and drift buttons; the default is 8.
		/// </summary>
		float driveMode;
		float prevDriveMode;
		// Use this for initialization
		void Awake ()
		{	
			ins=this;
			controlType=PlayerPrefs.GetInt("ControlType",0);
			controlSensitivity=PlayerPrefs.GetFloat("ControlSensitivity",1);
			driveMode=PlayerPrefs.GetFloat("DriveMode",8);
			prevDriveMode=driveMode;
		}
		
		void Start ()
		{
			// Awake has already set ins and read the prefs, so the panel can start hidden.
			gameObject.SetActive(false);
		}
		public void showSettingsPanel()
		{
			gameObject.SetActive(true);
			controlType=PlayerPrefs.GetInt("ControlType",0);
			controlSensitivity=PlayerPrefs.GetFloat("ControlSensitivity",1);
			driveMode=PlayerPrefs.GetFloat("DriveMode",8);
			prevDriveMode=driveMode;
			switch(controlType)
			{
				case 0:
				transform.Find("MainMenu").Find("BgImage").Find("TiltControlToggle").GetComponent<Toggle>().isOn=true;
				break;
				case 1:
				transform.Find("MainMenu").Find("BgImage").Find("ButtonControlToggle").GetComponent<Toggle>().isOn=true;
				break;
				case 2:
				transform.Find("MainMenu").Find("BgImage").Find("WheelControlToggle").GetComponent<Toggle>().isOn=true;
				break;
			}
			transform.Find("MainMenu").Find("BgImage").Find("ControlSensitivitySlider").GetComponent<Slider>().value=controlSensitivity;
			transform.Find("MainMenu").Find("BgImage").Find("ControlSensitivitySlider").Find("ValueText").GetComponent<Text>().text=controlSensitivity.ToString("F2");
			// Maps drive mode 0..10 onto the scrollbar's 0..1 range, e.g. 8 gives (8/2)/5 = 0.8.
			transform.Find("MainMenu").Find("BgImage").Find("DriveModeScrollbar").GetComponent<Scrollbar>().value=(driveMode/2)/5f;
		}
		public void closeSettingsPanel()
		{
			gameObject.SetActive(false);
		}
		public void saveSettings()
		{
			// If no toggle is on, controlType keeps the value it was loaded with.
			if(transform.Find("MainMenu").Find("BgImage").Find("TiltControlToggle").GetComponent<Toggle>().isOn)
			{
				controlType=0;
			}
			else if(transform.Find("MainMenu").Find("BgImage").Find("ButtonControlToggle").GetComponent<Toggle>().isOn)
			{
				controlType=1;
			}
			else if(transform.Find("MainMenu").Find("BgImage").Find("WheelControlToggle").GetComponent<Toggle>().isOn)
			{
				controlType=2;
			}
			controlSensitivity=transform.Find("MainMenu").Find("BgImage").Find("ControlSensitivitySlider").GetComponent<Slider>().value;
			PlayerPrefs.SetInt("ControlType",controlType);
			PlayerPrefs.Save();
				PlayerPrefs.SetFloat("ControlSensitivity",controlSensitivity);
				PlayerPrefs.Save ();
				PlayerPrefs.SetFloat("DriveMode",driveMode);
				PlayerPrefs.Save();
				prevDriveMode=driveMode;
				// Listeners are called only after all values are saved; MobileInput gets the new
				// values directly, while the car is only told that drive mode changed.
				MobileInput.ins.OnControlSettingsChanged(controlType,controlSensitivity);
				CarHolderManager.ins.getSelectedCar().GetComponent<WheelDrive_HN>().OnDriveModeChanged();
				closeSettingsPanel();
		}
		public void OnControlSensitivityChanged()
		{
			float sensitivity=transform.Find("MainMenu").Find("BgImage").Find("ControlSensitivitySlider").GetComponent<Slider>().value;
			// Only updates the label; the slider value is stored when saveSettings runs.
			transform.Find("MainMenu").Find("BgImage").Find("ControlSensitivitySlider").Find("ValueText").GetComponent<Text>().text=sensitivity.ToString("F2");
		}
		public int getControlType()
		{
			return controlType;
		}

     public void OnRaceButtonClicked()
     {
		 // Each press moves drive mode up one step, e.g. 8 becomes 10, and the clamp keeps further
		 // presses at 10.
		 driveMode+=2;
		 driveMode=Mathf.Clamp(driveMode,0,10);
		 transform.Find("MainMenu").Find("BgImage").Find("DriveModeScrollbar").GetComponent<Scrollbar>().value=(driveMode/2)/5f;
     }
	 public void OnDriftButtonClicked()
     {
		 driveMode-=2;
		  driveMode=Mathf.Clamp(driveMode,0,10);
		transform.Find("MainMenu").Find("BgImage").Find("DriveModeScrollbar").GetComponent<Scrollbar>().value=(driveMode/2)/5f;
     }
	}
