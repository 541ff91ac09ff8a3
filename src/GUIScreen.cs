/*
 * Base class for one HUD screen placed in front of either the orthographic or perspective HUD
 * camera. Awake moves the hierarchy onto that camera's HUD layer so GUIController's raycasts find
 * it, positions the listed buttons and makes this screen their acceptor. Start wires up nested
 * buttons and bars, positions everything and may make itself the opening screen. TransitionIn and
 * TransitionOut show and hide it, and the Do handlers receive button events, with BACK returning
 * to the previous screen.
 */
using UnityEngine;
using System.Collections;

public class GUIScreen : MonoBehaviour, ActionAcceptor{
    protected float transitionLast;
    protected bool transitionStarted;
    public bool orthographic;
    public Button[] buttons;
    public float transitionInTime = 0.5f;
    public float transitionOutTime = 0.5f;
    public bool startScreen;
    [System.NonSerialized]
    public GUIScreen lastScreen;
    float screenWidth;
    float screenHeight;

    protected Ray ray;
    public bool clickDown;
    public bool wasHolding;
    protected float heldThreshhold;
    protected float timeDowned;
    protected RaycastHit hit;
    protected Button hitButton;

    /// <summary>
    /// Depth from the camera to this screen, passed to ScreenToWorldPoint so the corner properties
    /// land on the screen's own plane.
    /// </summary>
    public float z{
        get{
            return transform.position.z - cam.transform.position.z;
        }
    }
    //global position of user top left corner of screen
    public Vector3 topLeftWorld{
        get{
            // Screen pixel y grows upwards, so (0, Screen.height) is the top-left pixel.
            return cam.ScreenToWorldPoint(new Vector3(0, Screen.height, z));
        }
    }
    //global position of user bottom right corner of screen
    public Vector3 bottomRightWorld{
        get{
            return cam.ScreenToWorldPoint(new Vector3(Screen.width, 0, z));
        }
    }
    //global position of user center
    public Vector3 centerScreenWorld{
        get{
            return new Vector3((topLeftWorld.x+bottomRightWorld.x)/2, (topLeftWorld.y+bottomRightWorld.y)/2, z);
        }
    }
    //global screen width
    public float ScreenWidth{
        get{
            return screenWidth;
        }
    }
    //global screen height
    public float ScreenHeight{
        get{
            return screenHeight;
        }
    }
    public Camera cam{
        get{
            return orthographic ? GUIController.me.orthoCam : GUIController.me.perspCam;
        }
    }
    public int layerNum{
        get{
            return orthographic ? LayerNames.ORTHO_HUD_LAYER_NUM : LayerNames.PERSP_HUD_LAYER_NUM;
        }
    }
    public int LayerMask{
        get{
            return orthographic ? (int)LayerNames.ORTHO_HUD_LAYER_MASK : (int)LayerNames.PERSP_HUD_LAYER_MASK;
        }
    }

    public virtual void Awake(){
        if(orthographic)
            Utility.SetLayerRecursively(gameObject, LayerNames.ORTHO_HUD_LAYER_NUM);
        else
            Utility.SetLayerRecursively(gameObject, LayerNames.PERSP_HUD_LAYER_NUM);

        // Null entries are logged and skipped rather than stopping the setup of the rest.
        foreach(Button b in buttons){
            if(b == null){
                Debug.LogError("Null button! Check the buttons list on this GUIScreen.", this);
                continue;
            }
            b.Position(cam);
            b.acceptor = this;
        }
        // Measured once here, so these reflect the window size at wake time.
        screenWidth = bottomRightWorld.x - topLeftWorld.x;
        screenHeight = topLeftWorld.y - bottomRightWorld.y;
    }
    public virtual void Start(){
        // SetupChildren walks the whole hierarchy, reaching buttons at any depth; only Buttons
        // that also carry a Positionable are wired and have Awake called.
        SetupChildren(transform);
        PositionElements();
        if(startScreen)
            GUIController.SwitchScreen(this);
    }
    private void SetupChildren(Transform trans){
        foreach(Transform child in trans){
            Positionable pos = child.GetComponent<Positionable>();
            if(pos){
                Button but = child.GetComponent<Button>();
                if(but){
                    but.acceptor = this;
                    but.Awake();
                }
            }
            GUIBar bar = child.GetComponent<GUIBar>();
            if(bar){
                bar.screen = this;
            }
            SetupChildren(child);
        }
    }
    public void PositionElements(){
        PosEl(transform);
    }
    private void PosEl(Transform trans){
        foreach(Transform child in trans){
            Positionable pos = child.GetComponent<Positionable>();
            if(pos){
                pos.Position(cam);
            }
            PosEl(child);
        }
    }
    //default transition behavior
    public virtual IEnumerator TransitionIn(){
        gameObject.SetActive(true);
        // Elements are repositioned on every entry, so a resize while hidden is picked up.
        PositionElements();
        yield return null;
    }
    //default transition behavior
    public virtual IEnumerator TransitionOut(){
        gameObject.SetActive(false);
        yield return null;
    }
    //this should be used when you want to parent a hudObject or posObject
    public void AddHudObject(GameObject GO){
        GO.transform.parent = transform;
    }
    /// <summary>
    /// Percentages run 0 to 1 from the top-left, with Lerp clamping outside that; with corners at x
    /// -5 and 5, leftPercent 0.25 gives x -2.5. The z component stays 0.
    /// </summary>
    public Vector3 PercentPosition(float topPercent, float leftPercent){
        Vector3 position = new Vector3();
        position.x = Mathf.Lerp(topLeftWorld.x, bottomRightWorld.x, leftPercent);
        position.y = Mathf.Lerp(topLeftWorld.y, bottomRightWorld.y, topPercent);
        return position;
    }
    public Vector3 GetButtonBottom(Button b){
        if(b == null){Debug.Log("no button given!"); return Vector3.zero;}
        Transform trans = b.transform;
        if(trans == null){Debug.Log("no button transform..."); return Vector3.zero;}
        // Bottom centre of the collider bounds in world space: a centre y of 2 with extent 0.5
        // gives y 1.5.
        return new Vector3(trans.collider.bounds.center.x, trans.collider.bounds.center.y-trans.collider.bounds.extents.y, trans.collider.bounds.center.z);
    }
    public virtual void DoButtonDown(Button button, int buttonNum = 0, bool isTouch = false){
        
    }
    /// <summary>
    /// Base handling covers only BACK; subclasses override these and can call the base for it.
    /// </summary>
    public virtual void DoButtonUp(Button button, int buttonNum = 0, bool isTouch = false){
        ButtonName buttonName = button.buttonName;
        switch(buttonName){
            case ButtonName.BACK:
                GUIController.SwitchScreen();
                break;
        }
    }
    public virtual void DoTouchMove(Button button, int buttonNum = 0, bool isTouch = false){
        
    }    
}
