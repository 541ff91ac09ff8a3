using UnityEngine;

public class PlayerRepresentationButton : Button 
{
	
	public string runnnerName = string.Empty;
	public RunnerBall runner;
	public ArchitectBall architect;
	private TextMesh label;
	private TextMesh dataLabel;

	//runner or architect
	public Player player;
	public bool isRunner;

	private float labelOffset = 1.5f;
	public bool topLabel = true;
	
	
	

	public static PlayerRepresentationButton CreateRep( GameObject GO, TextMesh label, Texture playerPic, Player p, bool topAlignedLabel = true ) {
		PlayerRepresentationButton rep = GO.AddComponent<PlayerRepresentationButton>();
		
		rep.label = label;
		rep.renderer.material.mainTexture = playerPic;
		rep.player = p;
		if (p.IsArchitect) rep.isRunner = false; else rep.isRunner = true;
		rep.topLabel = topAlignedLabel;
		
		return rep;
	}
	public static PlayerRepresentationButton CreateRep( GameObject GO, TextMesh label, Texture PlayerPic, bool runner, bool topAlignedLabel = true ) {
		
		PlayerRepresentationButton rep = GO.AddComponent<PlayerRepresentationButton>();
		rep.label = label;
		rep.renderer.material.mainTexture = PlayerPic;
		rep.isRunner = runner;
		rep.topLabel = topAlignedLabel;
		
		return rep;
	}
	
	// Use this for initialization
	public override void Start () 
	{
		base.Start();
		
		buttonName = ButtonName.PLAYERREPRESENTATION; //needs to be set here even though its set in the button prefab
		acceptor = HUDScreen.me; //The screen to which we should report button events (not very clean)
	}
	
	// Update is called once per frame
	public override void Update () 
	{
		base.Update();
		
		//keep title over player
		if (label != null) {
			label.transform.position = transform.position + Vector3.up * labelOffset * (topLabel ? 1 : -1);
		}
		
	}
	
	public override bool OnButtonDown(int buttonNum=0, bool isTouch=false) 
	{
		if (base.OnButtonDown(buttonNum, isTouch)) 
		{
			Debug.Log("2TODO: have spectator mode zoom to player and lock on");
			return true;
		}
		return false;
	}
	
}
