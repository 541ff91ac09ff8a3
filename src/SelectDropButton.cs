using UnityEngine;

//The button shows the drop in GUI and is used for selecting a drop to use while building.
public class SelectDropButton : Button {
	
	public GameObject menu;
	public GameObject selectedIndicator;
	private Drop selectedDrop;
		public Drop SelectedDrop { 
			get
			{
				if (selectedDrop == null) return originalDrop;
				
				return selectedDrop;
			}
			set
			{
				selectedDrop = value;
			}
		}
	public Drop originalDrop;
	public DROP_TYPE dropType;
	public Renderer iconPlane;
	private DropMenuData menuData;
	
	// Use this for initialization
	public void SetupButtonAndMenu () 
	{
		acceptor = HUDScreen.me; //The screen to which we should report button events (not very clean)
		buttonName = ButtonName.ARCHIDROP;
		
		if (ArchitectGameplay.me){
			if (ArchitectGameplay.me.dropSelectedPerType.ContainsKey(dropType)){//Could be false if not initialised. This will helps us to know.
			originalDrop = ArchitectGameplay.me.dropSelectedPerType[dropType];
			}
			else{//Error is handled elsewhere. ie. the ability is missing from ArchitectGameplay.drops
				Debug.LogError(dropType + " missing from dropSelectedPerType. Drop GUI failure inbound.");
				return;
			}
		}
			
		menuData = menu.GetComponent<DropMenuData>();
		if (GameController.MainPaver)
			for (int i = 0; i < GameController.AllTracksDropsData[GameController.MainPaver.trackType][dropType].Count; i++){
				menuData.buttons[i].drop = GameController.AllTracksDropsData[GameController.MainPaver.trackType][dropType][i];
			}
		
		UpdateDropButtons();//Add them to the screens list of GUIControllers
	}
	
	//Opens the drop menu
	public override bool OnButtonLongHeld(int buttonNum=0, bool isTouch=false) 
	{
		if (base.OnButtonLongHeld(buttonNum, isTouch)) 
		{
			//open menu
			menu.animation.Play("open");
			menu.SetActive(true);
			return true;
		}
		return false;
	}

	public override bool OnButtonUp(int buttonNum = 0, bool isTouch = false) 
	{
		if (base.OnButtonUp(buttonNum, isTouch)) 
		{
			OnButtonOffAndUp();
			
			return true;
		}
		return false;
	}
	
	//Handles the drop menu deactivation when it has lost focus.
	public override bool OnButtonOffAndUp(int buttonNum = 0, bool isTouch = false) {
		if (base.OnButtonOffAndUp(buttonNum, isTouch)) 
		{
			if (wasLongHolding) //If the menu was being displayed we need to close it and check if a drop has been seleceted
			{				
				//Raycast to see what was released on
				if (acceptor != null) 
				{
					ray = screen.cam.ScreenPointToRay(new Vector3(clickPosition.x, clickPosition.y, 10));	
					if (Physics.Raycast (ray, out hit, 50, screen.LayerMask)) 
					{
						DropMenuButtonData db = hit.transform.GetComponent<DropMenuButtonData>();
						if (db != null) 
						{
							if (db.drop == null)
							{
								Debug.LogWarning("No Drop", db);
							}
							else
							{
								selectedDrop = db.drop;
								ArchitectGameplay.me.SelectDrop(selectedDrop); //Client side, select the drop now for more responsive build prediciton
								UpdateDropButtons();//Update the GUI
							}
						}
						
						SelectDropButton sDropButt = hit.transform.gameObject.GetComponent<SelectDropButton>();
						if (sDropButt != null) 
						{
							ArchitectGameplay.me.SelectDrop(SelectedDrop); //Select the drop that this button represents
																			//(ie. the wall button should select the wall).
							UpdateDropButtons();//Update the GUI
						}
					}				
				}
				menu.animation.Play("close");
			}
			else//If only a simple button press, we need to deselect any drop we have selected!
			{
				ArchitectGameplay.me.SelectDrop(originalDrop);
			}
			
			return true;
			
		}
		return false;
	}
	
	public void AddIndicatorPosition()
	{
		HUDScreen.dropButtonPositions.Add(dropType, iconPlane.transform.position + Vector3.forward * 0.1f);
	}
	
	//Refreshes the images of the icons
	public void UpdateDropButtons ()
	{
		
		
		if(ArchitectGameplay.me)
		{
			#region Update indicator and main button
			
			Drop currentDrop = ArchitectGameplay.me.dropSelectedPerType[dropType];
			
		
			if (ArchitectGameplay.me.dropMana[dropType]  >= currentDrop.cost) 
			{
				iconPlane.material.mainTexture = currentDrop.icon;
			}
			else 
			{
				iconPlane.material.mainTexture = currentDrop.iconOff;
			}
			#endregion
			
			#region update menu
			int j = 0;
			foreach (Drop d in GameController.AllTracksDropsData[GameController.MainPaver.trackType][dropType]) 
			{
				if (d != ArchitectGameplay.me.dropSelectedPerType[dropType]) {//dont add current drop to the list, its being used
					
					DropMenuButtonData DMData = menuData.buttons[j];
					Transform t = DMData.transform;
					t.name = d.name;
					
					//Determine whether the drop is unlit or lit.
					if (ArchitectGameplay.me.dropMana[dropType] >= d.cost) {
						t.renderer.material.mainTexture = d.icon;
					}
					else {
						t.renderer.material.mainTexture = d.iconOff;
					}
					
					DMData.drop = d;
					j ++;
				}
			}
			#endregion			
		}//end of if
	}//end of function UpdateDropButtons
}
