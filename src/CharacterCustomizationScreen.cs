using UnityEngine;
using System.Collections;

public class CharacterCustomizationScreen : GUIScreen, GridDelegate 
{
	public static CharacterCustomizationScreen me;
	
	public Color[] colourSwatches = new Color[0];
	public GridView colourSwatchGrid;
	public GridView selectedColourGrid;
	protected GameObject selectedModel;
	public Collider selectedModelBackDrop;
	public SlideBar selectedModelRotSlider;
	
	private Button selectedColorButton = null;
	private int selectedColorButtonN = 0;	
	
	public string[] colourListItems;
	public string[] selectedColourListItems;
	
	public Color[] selectedColours = new Color[3];
	
	private int maxTextLength = 10; //if text exceeds this, then clamp
		
	public CharacterCustomizationScreen()
	{
		
	}
	
	public override void Awake()
	{		
		CharacterCustomizationScreen.me = this;
		this.colourSwatchGrid.owner = this;
		this.selectedColourGrid.owner = this;
		
		base.Awake();
	}
	
	public override void Start()
	{
		base.Start();
	}
	
	public void Update()
	{
		//only rotate around the y Axis, so do not apply to x or z
		if(selectedModelRotSlider != null && selectedModel != null)
			selectedModel.transform.eulerAngles = Vector3.up*selectedModelRotSlider.GetAbstractValue();
		colourSwatchGrid.UpdateList();
	}
	
	public override IEnumerator TransitionIn()
	{
		if(selectedModel != null) Destroy(selectedModel);
		
		foreach(GameObject model in CharacterModelSelectScreen.me.characterModels)
		{
			if(model == CharacterModelSelectScreen.me.selectedModel)
			{
				selectedModel = (GameObject)Instantiate(model); //create a new instance from this prefab...
				selectedModel.transform.position = selectedModelBackDrop.bounds.center + selectedModelBackDrop.bounds.extents.z*Vector3.back;
				break;
			}
		}
		
		colourSwatchGrid.numItemsTotal = colourSwatches.Length;
		selectedColourGrid.Reset();
		colourSwatchGrid.Reset();
		
		return base.TransitionIn();
	}
	
	public override IEnumerator TransitionOut()
	{
		return base.TransitionOut();
	}
	
	public override void DoTouchMove (Button button, int buttonNum = 0, bool isTouch = false)
	{
		base.DoTouchMove (button, buttonNum, isTouch);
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
		case "modelSelect":			
			GUIController.SwitchScreen(CharacterModelSelectScreen.me); 			
			break;
		}
	}
	///<summary>
	/// Return true when item is set for the grid given the item n index
	///</summary>
	public bool CellForGrid(int index, Button cell, GridView grid)  //return true when item is set for the grid given the item n index
	{
		if(grid == colourSwatchGrid)
		{
			if(index >= 0 && colourListItems.Length > 0 && index < colourListItems.Length)
			{
				TextMesh cellTextMesh = cell.GetComponentInChildren<TextMesh>();
				cellTextMesh.text = colourListItems[index];
				cell.buttonNameString = colourListItems[index];
						
				if(cell.buttonBillboard != null)
				{	
					cell.buttonBillboard.renderer.material.SetColor("_Color",colourSwatches[index]);
				}	
				
				if(cellTextMesh.text.Length > maxTextLength)//clamp text MUST MUST MUST MUST MUST MUST DO THIS!!!!!!!!!!!
				{
					cellTextMesh.text = cellTextMesh.text.Substring(0, maxTextLength);
				}
				return true;
			}
		}
		else if(grid == selectedColourGrid)
		{
			if(index >= 0 && selectedColourListItems.Length > 0 && index < selectedColourListItems.Length)
			{
				TextMesh cellTextMesh = cell.GetComponentInChildren<TextMesh>();
				cellTextMesh.text = selectedColourListItems[index];
				cell.buttonNameString = selectedColourListItems[index];
				
				if(cell.buttonBillboard != null)
				{	
					cell.buttonBillboard.renderer.material.SetColor("_Color",selectedColours[index]);
				}	
				
				if(cellTextMesh.text.Length > maxTextLength)//clamp text MUST MUST MUST MUST MUST MUST DO THIS!!!!!!!!!!!
				{
					cellTextMesh.text = cellTextMesh.text.Substring(0, maxTextLength);
				}						
				return true;
			}
		}
		else 
		{
			
		}
		return false;
	}
	
	public void OnToucheCell(Button cell, GridView grid)
	{
		if(grid == colourSwatchGrid)//if they touched a swatch, an index of which colour is to change
		{
			if(this.selectedColorButton != null)//no invalid stuff pls
			{
				selectedColours[this.selectedColorButtonN] = cell.buttonBillboard.gameObject.renderer.material.color;
				
				selectedColorButton.buttonBillboard.renderer.material.SetColor("_Color",selectedColours[selectedColorButtonN]);
			}
		}
		else if(grid == selectedColourGrid)
		{
			if(this.selectedColorButton != cell)
			{
				this.selectedColorButton = cell;
			
				for(int i = 0; i < this.selectedColourListItems.Length; i++)
				{
					if(cell.buttonNameString == this.selectedColourListItems[i])
					{
						this.selectedColorButtonN = i;
						Debug.Log("Selected: " + i);
						break;
					}
				}
			}
		}
		else 
		{
			
		}
	}
	
	
}
