/*
 * Drives a tutorial overlay that highlights UI buttons in steps. AfterStart creates highlight,
 * block and item marker instances under configured rects and hides them. StartTutorCharacterUI
 * moves the step from Part_Weit to waiting for the name popups. LateUpdate then advances once
 * every BlockPopup is inactive, and shows the matching helper group once per step change.
 * GoInBattleGround and CompleteTutorCharacterUI set later steps and store progress values 1 and 2
 * in PlayerPrefs. Each public entry point first compares TutorCharacterComplete with 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class CutScene_TutorUI : MonoBehaviour
{

	/// <summary>
	/// The steps are listed in order. LateUpdate only moves the step on from
	/// Part_WeitCloseNamePopup; the public methods set the other steps.
	/// </summary>
	public enum CutScenePart
	{
		Part_Weit,
		Part_WeitCloseNamePopup,
		Part_SelectCharacter,
		Part_GoInBattleGround,
		Part_Complete
	}

	public CutScenePart _cutScenePart;

	/// <summary>
	/// Holds the last step whose helpers were toggled, so LateUpdate changes visibility once per
	/// step instead of every frame. It starts at Part_Weit, the enum's zero value, so the first
	/// switch to a later step is detected.
	/// </summary>
	CutScenePart _cutScenePartBlock;

	int tutorialUICharacterComplete = 0;

	int tutorialUIBuildItemComplete = 0;

	bool Part_Weit;
	bool Part_WeitCloseNamePopup;
	bool Part_SelectCharacter;
	bool Part_GoInBattleGround;

	public Transform CharatcerRoot;

	public GameObject BlockUI;
	public RectTransform[] BlockUIArea;
	public GameObject[] BlockPopup;
	public GameObject[] DisableGameObject;

	public RectTransform[] SelectCharacterButton;
	public RectTransform[] SpecSelectCharacterButton;
	public RectTransform[] GoInBattleGroundButton;
	public RectTransform[] SpecGoInBattleGroundButton;
	public GameObject LookAtMeButton;
	public GameObject LookAtMeButtonSpecial;

	public RectTransform[] ItemUniverse;
	public GameObject LookAtMeItemUniverse;

	/// <summary>
	/// These lists hold the instances AfterStart creates, one per target rect, so each group can be
	/// shown or hidden together.
	/// </summary>
	List<GameObject> blockUIElelents = new List<GameObject>();
	List<GameObject> SelectCharacterElelents = new List<GameObject>();
	List<GameObject> GoInBattleGroundElelents = new List<GameObject>();
	List<GameObject> ItemUniverseElelents = new List<GameObject>();

	/// <summary>
	/// Checks each popup's own activeSelf flag and ignores its parents. An empty array returns
	/// false at once, so the wait step would pass on the first frame.
	/// </summary>
	private bool ActivePopup()
	{
		for(int i=0;i<BlockPopup.Length;i++)
			if(BlockPopup[i].activeSelf)
				return true;
		return false;
	}

	/// <summary>
	/// The value is fixed at 2. The "&gt; 1" guards in the public methods therefore return early,
	/// and the "&gt; 0" check in AfterStart skips creating the select-character, item and block
	/// helpers.
	/// </summary>
	public int TutorCharacterComplete
	{
		get
		{
			return 2;
		}
	}


	public int TutorialUIBuildItemComplete
	{
		get
		{
			// Returns 0 when no value has been saved under the key.
			return PlayerPrefs.GetInt("TutorialUIBuildItemComplete", 0);
		}
	}

	public void StartTutorCharacterUI(bool characterIsReady)
	{
		
		if(TutorCharacterComplete>1)
			return;

		AfterStart();

		// Only the first step moves forward; on later calls the step stays as it is.
		if(_cutScenePart == CutScenePart.Part_Weit)
		{
			_cutScenePart = CutScenePart.Part_WeitCloseNamePopup;
			Part_Weit = true;
			print("StartTutorUICharacter");
		}

	}

	public void GoInBattleGround()
	{

		if(TutorCharacterComplete>1)
			return;

		Part_SelectCharacter = true;
		_cutScenePart = CutScenePart.Part_GoInBattleGround;
		// Stores 1 as the character tutorial's progress; CompleteTutorCharacterUI later stores 2
		// under the same key.
		PlayerPrefs.SetInt("TutorialUICharacterComplete", 1);
		print("GoInBattleGround Active");
	}

	public void CompleteTutorCharacterUI()
	{
		if(TutorCharacterComplete>1)
			return;

		// This guard makes the key write and the log happen once, however often the method is
		// called.
		if(_cutScenePart != CutScenePart.Part_Complete)
		{
			_cutScenePart = CutScenePart.Part_Complete;
			PlayerPrefs.SetInt("TutorialUICharacterComplete", 2);
			print("TutorialUICharacterComplete");

		}
	}

	void HelpersActive(List<GameObject> _button, bool state)
	{
		for(int i=0; i<_button.Count; i++)
		{
			_button[i].SetActive(state);
		}
	}

	/// <summary>
	/// Compares by reference against both special arrays. A match makes the caller use
	/// LookAtMeButtonSpecial instead of LookAtMeButton.
	/// </summary>
	bool CheckSpecButtom(RectTransform checkButtom)
	{
		for(int i=0; i<SpecGoInBattleGroundButton.Length; i++)
			if(SpecGoInBattleGroundButton[i] == checkButtom)
				return true;
		
		for(int i=0; i<SpecSelectCharacterButton.Length; i++)
			if(SpecSelectCharacterButton[i] == checkButtom)
				return true;

		return false;

	}

	/// <summary>
	/// Each call appends new instances to the helper lists without clearing them, so calling it
	/// twice creates duplicate highlights.
	/// </summary>
	public void AfterStart()
	{
		tutorialUICharacterComplete = TutorCharacterComplete;

		tutorialUIBuildItemComplete = TutorialUIBuildItemComplete;

		GameObject go;

		// Battleground highlights are created whatever progress is saved, then hidden until
		// LateUpdate reaches Part_GoInBattleGround.
		for(int i = 0; i < GoInBattleGroundButton.Length; i++)
		{
			
			if(CheckSpecButtom(GoInBattleGroundButton[i]))
				go = Instantiate(LookAtMeButtonSpecial, GoInBattleGroundButton[i]);
			else
				go = Instantiate(LookAtMeButton, GoInBattleGroundButton[i]);
			
			GoInBattleGroundElelents.Add(go);
		}

		HelpersActive(GoInBattleGroundElelents, false);

		// DisableGameObject entries are hidden on every call, and nothing in this class turns them
		// back on.
		for(int i=0; i<DisableGameObject.Length; i++)
		{
			DisableGameObject[i].SetActive(false);
		}

		// When any character progress is saved, the remaining helpers are not created. Their lists
		// stay empty, and later toggles on them do nothing.
		if(tutorialUICharacterComplete>0)
			return;

		for(int i=0; i<SelectCharacterButton.Length; i++)
		{
			
			if(CheckSpecButtom(SelectCharacterButton[i]))
				go = Instantiate(LookAtMeButtonSpecial, SelectCharacterButton[i]);
			else
				go = Instantiate(LookAtMeButton, SelectCharacterButton[i]);

			SelectCharacterElelents.Add(go);
		}


		for(int i = 0; i < ItemUniverse.Length; i++)
		{
			go = Instantiate(LookAtMeItemUniverse, ItemUniverse[i]);
			ItemUniverseElelents.Add(go);

		}


		for(int i=0; i<BlockUIArea.Length; i++)
		{
			go = Instantiate(BlockUI, BlockUIArea[i]);
			blockUIElelents.Add(go);
		}

		HelpersActive(SelectCharacterElelents, false);
		HelpersActive(ItemUniverseElelents, false);
		HelpersActive(blockUIElelents, false);
	}


	void LateUpdate ()
	{


		// Once no popup is active, the step becomes Part_SelectCharacter if progress is 0, and
		// Part_GoInBattleGround otherwise. With the fixed value 2, the else branch is taken.
		if(_cutScenePart == CutScenePart.Part_WeitCloseNamePopup)
		{
			if(!ActivePopup())
			{
				Part_WeitCloseNamePopup = true;
				 print("NamePopup IS Close");
				if(TutorCharacterComplete == 0)
				{
					_cutScenePart = CutScenePart.Part_SelectCharacter;
				}
				else
					_cutScenePart = CutScenePart.Part_GoInBattleGround;
				
			}
		}

		// This check runs in the same frame as the advance above, so the helpers appear without a
		// frame's delay.
		if(_cutScenePart == CutScenePart.Part_SelectCharacter)
		{
			if(_cutScenePartBlock!= _cutScenePart)
			{
				_cutScenePartBlock = _cutScenePart;
				HelpersActive(blockUIElelents, true);
				HelpersActive(SelectCharacterElelents, true);
				HelpersActive(ItemUniverseElelents, true);
			}
		}

		// Entering this step hides the select-character, item and block helpers and shows only the
		// battleground highlights.
		if(_cutScenePart == CutScenePart.Part_GoInBattleGround)
		{
			if(_cutScenePartBlock!= _cutScenePart)
			{
				_cutScenePartBlock = _cutScenePart;
				HelpersActive(blockUIElelents, false);
				HelpersActive(SelectCharacterElelents, false);
				HelpersActive(ItemUniverseElelents, false);
				HelpersActive(GoInBattleGroundElelents, true);
			}
		}

	}

}
