using CodeStage.AntiCheat.Storage;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Receives detector callbacks. Every detection logs, drops the Photon connection and shows the
/// access-denied popup.
/// </summary>
public class AntiCheatDetectorListener : MonoBehaviour
{
    [SerializeField] private GameObject popupAccessDenied;

    // Callback, which is called, when Speed Hack Detector detects Cheating Engine or other memory injection based speed hack.
    // Please note - on some devices like new Samsungs, ThreadTime stream can be protected by system.
    // In this case, Speed Hack Detector won't be able to read it and logs once about that fact.
    // Refer this manual for details - https://codestage.net/uas_files/antispeed/current/api/class_code_stage_1_1_anti_cheat_1_1_detectors_1_1_speed_hack_detector.html#a6255f311afc9e03bbf93367d18c2f65f
    public void OnSpeedHackDetected()
    {
        Debug.LogWarning("Speed hack Detected!");
        BlockAccess();
    }

    // Callback, which is called if Injection Detector founds any suspicious activity due to an attempt to detect or block Cheating Engine process.
    public void OnInjectionDetected()
    {
        Debug.LogWarning("Injection Detected!");
        BlockAccess();
    }
    
    /// Obscured Vars Cheating Detector event handler.
    /// Called every time obscured vars cheat detected.
    public void OnObscuredTypeCheatingDetected()
    {
        Debug.LogWarning("Obscured Vars Cheating Detected!");
        BlockAccess();
    }

    private void BlockAccess()
    {
        // The name check ignores case, so any scene whose name contains "splash" keeps its Photon
        // connection, but the popup is still shown there.
        if(!SceneManager.GetActiveScene().name.ToLower().Contains("splash"))
        {
            if(PhotonNetwork.connected)
            {
                PhotonNetwork.Disconnect();
            }
        }
        // The popup is optional. Without one, a detection only logs and disconnects.
        if (popupAccessDenied != null)
        {
            popupAccessDenied.SetActive(true);
        }
    }
}
