using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class bl_PlayerSettings : bl_PhotonHelper
{

    public const string LocalTag = "Player";
    public const string AITag = "AI";

	public NavMeshAgent NavMesh;
    public string RemoteTag = "Remote";
    public Team m_Team = Team.All;                //Player team 
    [Header("When the player is local disable these scripts")]
    public List<MonoBehaviour> Local_DisabledScripts = new List<MonoBehaviour>();   //All scripts that want to be disabled in local player
    [Header("When the player is local disable these game objects")]
    public List<GameObject> Local_DesactiveObjects = new List<GameObject>();        //All game objects that want to be desactivated in local player
    [Header("When the player is local now, activate these scripts")]
    public List<MonoBehaviour> Local_ActivateScripts = new List<MonoBehaviour>();   //All scripts that want to be active if the player is now local
    [Header("When the player is network, disable these scripts")]
    public List<MonoBehaviour> Remote_DisabledScripts = new List<MonoBehaviour>();  //All scripts that want to be desactive in Remote player now
    [Header("When the player is network, deactivate these scripts")]
    public List<MonoBehaviour> Remote_DeactivateScripts = new List<MonoBehaviour>();  //All scripts that want to be desactive in Remote player now
    [Header("When the player is network, disable these game objects")]
    public List<GameObject> Remote_DesactiveObjects = new List<GameObject>();       //All game objects that want to be desactivated in Remote player now
    private PhotonVoiceSpeaker speaker;
    private bl_GameManager gameManager;
    private bl_RoomMenu roomMenu;

    void Awake()
    {
        gameManager = bl_UtilityHelper.GetGameManager;
        if(gameManager != null)
        {
            roomMenu = gameManager.GetComponent<bl_RoomMenu>();
            // Voice is never switched on for bots or in the tutorial, and nothing is switched on
            // when no game manager exists.
            if (!gameManager.IsTutor && !IsAI)
            {
                var recorder = GetComponent<PhotonVoiceRecorder>();
                if (recorder != null) recorder.enabled = true;

                speaker = GetComponent<PhotonVoiceSpeaker>();
                if (speaker != null) speaker.enabled = true;
            }
        }

		// A bot owned by this client counts as local even when isMine is false, so it keeps its AI
		// scripts and NavMesh.
		if (isMine || isLocalBot)
        {
            LocalPlayer();
        }
        else
        {
            RemotePlayer();
        }
    }

	/// <summary>
	/// The flag is only ever set to true here; clearing it is left to bl_RoomMenu.
	/// </summary>
	void Update()
	{
		//for showing if the player is speaking
		if(roomMenu != null && speaker != null)
		{
			if (speaker.IsPlaying)
			{
	            roomMenu.SpeakerIsPlaying = true;
	        }
		}
	}

    public void RemotePlayer()
    {
        //disable all scripts that necessary don't be actived on remote player
        //desactive them is other way if you dont restart the lists in Local player function to clear it
        //OR if you setActive = false the remote player not going be update in other players because
        //all logic going to stop working
        foreach (MonoBehaviour m in Remote_DisabledScripts) { Destroy(m); }
        foreach (MonoBehaviour m in Remote_DeactivateScripts) { m.enabled = false; }
		if (NavMesh != null) NavMesh.enabled = false;                                                       //try desactive nav mesh agent
        foreach (GameObject g in Remote_DesactiveObjects) 
        {
            if (g != null) { g.SetActive(false); }                                                          //desactive the specified gameObjects
        }

        // Remote bots keep the AI tag so code searching by tag still finds them.
        if (IsAI) { this.gameObject.tag = AITag; }
        else { this.gameObject.tag = RemoteTag; }
    }

    /// <summary>
    /// Runs on every client when the host changes; only the client that just became master turns
    /// remote copies back on, so it can drive bots it did not spawn.
    /// </summary>
    public override void OnMasterClientSwitched(PhotonPlayer newMaster)
    {
		if(PhotonNetwork.isMasterClient)
        RemoteToLocalPlayer();
    }

    /// <summary>
    /// Undoes only the Remote_DeactivateScripts and NavMesh steps; scripts in
    /// Remote_DisabledScripts were destroyed in RemotePlayer and cannot be brought back, so
    /// anything the new host must run belongs in Local_ActivateScripts and must be disabled, not
    /// destroyed.
    /// </summary>
    public void RemoteToLocalPlayer()
    {
        foreach (MonoBehaviour m in Local_ActivateScripts) { m.enabled = true; }
        if (NavMesh != null) NavMesh.enabled = true;
    }

    public void LocalPlayer()
    {
        if (IsAI)
        {
            this.gameObject.tag = AITag;
        }
        else
        {
            name = PhotonNetwork.player.NickName;
            // Any team name other than these four, including an unset one, falls back to Team.All.
            if (myTeam == Team.Delta.ToString()) { m_Team = Team.Delta; }
            else if(myTeam == Team.Recon.ToString()) { m_Team = Team.Recon; }
            else if (myTeam == Team.Players.ToString()) { m_Team = Team.Players; }
            else if(myTeam == Team.Deadites.ToString()) { m_Team = Team.Deadites; }
            else { m_Team = Team.All; }
            this.gameObject.tag = LocalTag;
            // The local player's view is the camera the scene's scripts look through.
            EvmeTra.App.AppController.Instance.PlayerCamera = GetComponentInChildren<Camera>(true);
        }

        // Destroy takes effect at the end of the frame, so these scripts may still receive calls
        // during this frame.
        foreach (MonoBehaviour m in Local_DisabledScripts) { Destroy(m); }
        foreach (GameObject g in Local_DesactiveObjects) { g.SetActive(false); }//if you use setActive = false, the player not going be update in other player
    }
}
