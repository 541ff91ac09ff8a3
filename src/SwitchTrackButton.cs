/*
 * Selects a track type through a fan menu. A long hold opens the menu, and releasing over the fan
 * picks a type from the angle of the hit point. SwitchTrack applies the chosen type, sends it
 * through ArchitectParts.RPC_SwitchTrack, and lays the other types' icons around the fan, creating
 * them on first use and reusing them afterward.
 */
using UnityEngine;
using System.Collections.Generic;

public class SwitchTrackButton : Button{
	public GameObject menu;

	private Transform fan;
	public int trackType;
	public Renderer iconPlane;
	public float iconRadius = 1.0f;
	public float iconScale = 0.25f;
	public List<MeshRenderer> iconRenderers = new List<MeshRenderer>();

	public override void Start () 
	{
		base.Start();
		buttonName = ButtonName.SWITCHTRACK;
		
		// If several children are named fan, the last one found is kept.
		foreach(Transform t in menu.transform)
		{
			if(t.name == "fan"){
				fan = t;
			}
		}
		
		SwitchTrack();
	}
	
	public override bool OnButtonLongHeld(int buttonNum = 0, bool isTouch = false) {
		if (base.OnButtonLongHeld(0, false)) 
		{
			menu.animation.Play("open");

			return true;
		}
		return false;
	}
	
	public override bool OnButtonUp(int buttonNum = 0, bool isTouch = false) {
		if (base.OnButtonUp(buttonNum, isTouch)) 
		{
			OnButtonOffAndUp();
			
			return true;
		}
		return false;
	}
	
	public override bool OnButtonOffAndUp(int buttonNum = 0, bool isTouch = false) {
		if (base.OnButtonOffAndUp(buttonNum, isTouch)) 
		{
			if (wasLongHolding) 
			{
				//Raycast to see what was released on
				if (screen) 
				{
					ray = screen.cam.ScreenPointToRay(clickPosition);
					if (Physics.Raycast (ray, out hit, float.PositiveInfinity, screen.LayerMask)){
						if(hit.collider.gameObject.name == "fan" && TrackData.me){
							// The fan shows every type except the current one, so a slot index at
							// or above trackType is shifted up by one. Example: 4 types give
							// 60-degree sectors, so a hit at 70 degrees is slot 1, and with
							// trackType 1 the new type is 2.
							int newType = (int)(Vector3.Angle(hit.point - hit.collider.transform.position, Vector3.left) / (180/(TrackData.me.types.Count - 1)));
							if (newType >= trackType)
							{
								trackType = newType + 1;
							}
							else
							{
								trackType = newType;
							}
							SwitchTrack();
						}
					}
				}
				menu.animation.Play("close");
			}
			return true;
		}
		return false;
	}
	
	
	private void SwitchTrack ()
	{
		if (trackType >= 0 && TrackData.me && TrackData.me.types.Count > trackType)
		{
			iconPlane.material.mainTexture = TrackData.me.types[trackType].switchIcon;
			ArchitectParts.RPC_SwitchTrack(trackType);
			
			int j = 0;
			// The first icon sits half a sector from the right axis, and each next icon a full
			// sector further on. With 4 types, icons land at 30, 90 and 150 degrees.
			float segAng = 180f / ((TrackData.me.types.Count - 1) * 2);
			
			for (int i = 0; i < TrackData.me.types.Count; i++)
			{
				if ( i != trackType)
				{
					if (iconRenderers.Count <= j){//Only be called the first time the script is run
						
						iconRenderers.Add(UnityEngine.Object.Instantiate(iconPlane) as MeshRenderer);
						iconRenderers[j].transform.parent = fan;
						iconRenderers[j].transform.localScale *= iconScale;
						iconRenderers[j].transform.localPosition = Quaternion.AngleAxis(segAng, Vector3.forward)
								* Vector3.right
								* iconRadius
								+ Vector3.forward * 0.1f;
						
					}
					iconRenderers[j].material.mainTexture = TrackData.me.types[i].switchIcon;
					
					segAng += 180f / (TrackData.me.types.Count - 1);
					j ++;
				}
			}
		}
		else
		{
			Debug.LogWarning("Can't switch track, not trackdata or type out of range");
		}
	}
}
