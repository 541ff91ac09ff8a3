/*
 * Lists the character model prefabs in a grid and records which one the player touches, so the
 * colour customization screen can place a copy of it. Each TransitionIn rebuilds the name list
 * from characterModels and resets the grid. CellForGrid fills a cell for a grid index with the
 * model's name and a child instance of that model. OnToucheCell maps the touched cell back to a
 * model by its name. CharacterCustomizationScreen later reads characterModels and selectedModel
 * through the static me.
 */
using UnityEngine;
using System.Collections;

public class CharacterModelSelectScreen : GUIScreen, GridDelegate 
{
	public GridView modelListView;
	public static CharacterModelSelectScreen me;
	public GameObject[] characterModels = new GameObject[0]; //indexed by gridview index
	public GameObject selectedModel;
	
	protected string[] modelListItems;
	
	private int maxTextLength = 10; //if text exceeds this, then clamp
	
	

	public CharacterModelSelectScreen ()
	{
	}
	
	public override void Awake()
	{
		base.Awake();
		// The static me is how the colour screen reaches this instance, so it must be set before
		// that screen transitions in.
		CharacterModelSelectScreen.me = this;
		this.modelListView.owner = this;
	}
	
	public override void Start()
	{
		base.Start();
	}
	
	public void Update()
	{
		if(Input.GetKeyDown(KeyCode.C))
			GUIController.SwitchScreen(this);
		
		this.modelListView.UpdateList();
	}
	
	public override IEnumerator TransitionIn()
	{
		// The names array has the same length as characterModels, so grid index i always refers to
		// model i; a null model leaves a null name in its slot.
		modelListItems = new string[characterModels.Length]; //list of strings of item names
		for(int i = 0; i < characterModels.Length; i++)
		{
			if(characterModels[i] == null)
				continue;
			
			modelListItems[i] = characterModels[i].name + string.Empty; //item name
		}
		
		// The count includes null model slots, so the grid asks for those indices too.
		modelListView.numItemsTotal = characterModels.Length; //how many items to list
		modelListView.Reset();//start at the beginning
		
		return base.TransitionIn();
	}
	
	public override IEnumerator TransitionOut()
	{
		return base.TransitionOut();
	}
	
	public override void DoButtonDown (Button button, int buttonNum = 0, bool isTouch = false)
	{
		
		base.DoButtonDown (button, buttonNum, isTouch);
	}
	public override void DoButtonUp (Button button, int buttonNum = 0, bool isTouch = false)
	{
		base.DoButtonUp (button, buttonNum, isTouch);
		
		switch(button.buttonNameString)
		{
		case "colorScreen":
			Debug.Log("TRYING TO SWITCH TO COLOR");
			GUIController.SwitchScreen(CharacterCustomizationScreen.me);			
			break;
		}
	}
	public override void DoTouchMove (Button button, int buttonNum = 0, bool isTouch = false)
	{
		base.DoTouchMove (button, buttonNum, isTouch);
	}
	
	public bool CellForGrid(int index, Button cell, GridView grid)
	{
		if(index >= 0 && modelListItems.Length > 0 && index < modelListItems.Length)
		{
			TextMesh cellTextMesh = cell.GetComponentInChildren<TextMesh>();
			cellTextMesh.text = modelListItems[index];
			// The full, unclamped name is kept here because OnToucheCell matches it against the
			// prefab names.
			cell.buttonNameString = modelListItems[index]; //use this for events...!
			
			// Each call adds a new instance of the prefab as a child of the cell, placed at the
			// cell's local origin.
			GameObject cellModel = (GameObject)Instantiate(characterModels[index]);
			cellModel.transform.parent = cell.transform;
			cellModel.transform.localPosition = Vector3.zero;
			
			// For example, a 14-character name shows as its first 10 characters on the cell, while
			// buttonNameString still holds all 14.
			if(cellTextMesh.text.Length > maxTextLength)//clamp text MUST MUST MUST MUST MUST MUST DO THIS!!!!!!!!!!!
			{
				cellTextMesh.text = cellTextMesh.text.Substring(0, maxTextLength);
			}			
			return true;
		}
		return false;
	}
	
	public void OnToucheCell(Button cell, GridView grid)
	{
		Debug.Log("TRYING:selectionMade");
		//check which model we selected...
		for(int i = 0; i < this.characterModels.Length; i++)
		{			
			// The first model whose name matches wins, so with duplicate names the earlier one is
			// selected; with no match, selectedModel keeps its previous value.
			if(characterModels[i].name == cell.buttonNameString)
			{
				this.selectedModel = characterModels[i];
				break;
			}			
		}		
	}
	
	public override string ToString()
	{
		return "[CharacterModelSelectScreen]";
	}
}
