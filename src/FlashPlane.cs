using UnityEngine;

public class FlashPlane : MonoBehaviour {
	
	public enum FLASH_TYPE {
		GOOD,BAD,OUT_OF_AMMO,POWERUP,SHIELD
	}
	
	public static FlashPlane me;
	
	Color color;
	public float fadeLength = 0.25f;
	public float maxAlpha = 0.75f;
	
	float startTime = Mathf.Infinity;
	bool fadingIn = true;
	
	void Awake(){
		me = this;
	}

	//update will change the color of the material until it is no longer visible
	void Update () {
		if(this.startTime != Mathf.Infinity){
			float t = (Time.time - this.startTime);
			if(t > fadeLength){
				if(this.fadingIn){
					this.fadingIn = false;
					this.startTime = Time.time;
					return;
				} else {
					this.fadingIn = true;
					this.startTime = Mathf.Infinity;
					this.renderer.material.color = new Color(0,0,0,0);
					return;
				}
			}
			float a = t/fadeLength;
			if(!this.fadingIn)
				a = 1.0f - a;
			this.renderer.material.color = new Color(color.r,color.g,color.b,a*maxAlpha);
		}
	}
	
	public void DoFlashPlane(FLASH_TYPE flashType){
		switch(flashType){
		case FLASH_TYPE.GOOD: color = Color.green; break;
		case FLASH_TYPE.BAD: color = Color.red; break;
		case FLASH_TYPE.OUT_OF_AMMO: color = Color.grey; break;
		case FLASH_TYPE.POWERUP: color = Color.yellow; break;
		case FLASH_TYPE.SHIELD: color = Color.cyan; break;
		}
		this.fadingIn = true;
		this.startTime = Time.time;
	}
	
	//overloaded version of the above function, which checks for a player type
	public void DoFlashPlane(FLASH_TYPE flashType, PLAYER_TYPE playerType){
		//only do this if this is the right player
		if(GameController.PlayerType == playerType) DoFlashPlane(flashType);
	}
	
	//overloaded version of the above function, but uses a boolean instead of an enum. This can tell a player they got hurt or healed.
	public void DoFlashPlane(bool hurt,  PLAYER_TYPE playerType){
		DoFlashPlane(hurt ? FLASH_TYPE.BAD : FLASH_TYPE.GOOD, playerType);
	}
}
