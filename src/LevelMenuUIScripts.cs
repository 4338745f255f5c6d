/*
 * Switches between numbered menu panels, where index 0 means no panel is open. It fills the
 * level-select panel at index 1 with the active level number and with previous and next buttons
 * that keep the level between 0 and numberOfLevels - 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelMenuUIScripts : MonoBehaviour {

	public int activePanelIndex;
	public List<Transform> MenuPanels = new List<Transform>();
	
	// Use this for initialization
	void Start () {
		OpenCloseMenu();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void OpenMenu(int menu)
	{
		activePanelIndex = menu;
		OpenCloseMenu();
	}

	public void CloseMenu()
	{
		activePanelIndex = 0;
		OpenCloseMenu();
	}

	public void OpenCloseMenu()
	{
		// Starts at 1, so this loop never toggles panel 0, and CloseMenu deactivates every other
		// panel.
		for (int i = 1; i < MenuPanels.Count; i++)
		{
			if (i == activePanelIndex)
			{
				MenuPanels[i].gameObject.SetActive(true);
			}else if (MenuPanels[i].gameObject.activeSelf)
			{
				MenuPanels[i].gameObject.SetActive(false);
			}
		}
		SetValues();
	}

	public void SetValues() {
		if (activePanelIndex == 1) {
			MenuPanels[1].Find ("Level Text").GetComponent<Text> ().text = "Level " + GlobalController.activeLvl.ToString();
			if (GlobalController.activeLvl == 0) {
				MenuPanels[1].Find ("PrevLevel").gameObject.SetActive(false);
			} else {
				MenuPanels[1].Find ("PrevLevel").gameObject.SetActive(true);
			}
			// With 10 levels, level 9 hides NextLevel.
			if (GlobalController.activeLvl + 1 >= GlobalController.numberOfLevels) {
				MenuPanels[1].Find ("NextLevel").gameObject.SetActive(false);
			} else {
				MenuPanels[1].Find ("NextLevel").gameObject.SetActive(true);
			}
		}
	}

	public void AdjacentMenu(int next)
	{
		// Moves only if the target stays in range, so from level 0 a step of -1 does nothing.
		if (GlobalController.activeLvl + next >= 0 && GlobalController.activeLvl + next < GlobalController.numberOfLevels) {
			GlobalController.activeLvl += next;
			SetValues ();
		}
	}

	public void PlayLevel()
	{
		GlobalController.LoadLevel ();
	}
}
