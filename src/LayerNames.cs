/*
 * Gathers the project's layer and tag names as constants and derives Unity layer numbers and masks
 * from them. Every property looks the name up with LayerMask.NameToLayer on each read, so the
 * names must match the project's layer settings.
 */
using UnityEngine;

public class LayerNames : MonoBehaviour
{
    /// <summary>
    /// Layer names must match the project's layers exactly, including case.
    /// </summary>
    public const string PERSP_HUD_LAYER = "PerspHUD";
    public const string ORTHO_HUD_LAYER = "OrthoHUD";
    public const string TERRAIN_LAYER = "Terrain";
    public const string DUMMY_TERRAIN_LAYER = "DummyTerrain";
    public const string FLOATER_LAYER = "Floater";
    public const string DROPPLANE_LAYER = "DropPlane";
    public const string ARCHITECT_LAYER = "Architect";
    public const string STOP_ON_BOUNDS_LAYER = "StopOnBounds";
    public const string ARCHI_DROP_LAYER = "ArchiDrop";
    public const string PROP_LAYER = "PropLayer";
    public const string PICKUP_LAYER = "Pickup";
    public const string KNOT_START_LAYER = "KnotStart";
    public const string WORLDMAP_VR_BUTTON_LAYER = "WorldMapVRButton";

    /// <summary>
    /// Tag names must match tags defined in the project, since nothing here checks them.
    /// </summary>
    public const string UNTAGGED = "Untagged";
    public const string PLAYER_TAG = "Player";
    public const string PICKUP_TAG = "Pickup";
    public const string OBSTACLE_TAG = "Obstacle";
    public const string COIN_TAG = "Coin";
    public const string BULLET_TAG = "Bullet";
    public const string GUI_BLOCKER_TAG = "GUIBlocker";
    public const string EXLUDE_FROM_METABOUNDS_TAG = "ExcludeFromMetaBounds";
    /// <summary>
    /// A mask sets the one bit for the layer's number: a Terrain layer at number 8 gives
    /// 1&lt;&lt;8, which is 256. If the name is missing, NameToLayer returns -1, and C# masks the
    /// shift count to 31, giving the sign bit instead.
    /// </summary>
    public static LayerMask TERRAIN_LAYER_MASK { get { return (LayerMask)(1<<LayerMask.NameToLayer(LayerNames.TERRAIN_LAYER)); } }
    public static LayerMask DUMMY_TERRAIN_LAYER_MASK { get { return (LayerMask)(1<<LayerMask.NameToLayer(LayerNames.DUMMY_TERRAIN_LAYER)); } }
    public static LayerMask FLOATER_LAYER_MASK { get { return (LayerMask)(1<<LayerMask.NameToLayer(LayerNames.FLOATER_LAYER)); } }
    public static LayerMask DROPPLANE_LAYER_MASK { get { return (LayerMask)(1<<LayerMask.NameToLayer(LayerNames.DROPPLANE_LAYER)); } }
    public static LayerMask ARCHITECT_LAYER_MASK { get { return (LayerMask)(1<<LayerMask.NameToLayer(LayerNames.ARCHITECT_LAYER)); } }
    public static LayerMask STOP_ON_BOUNDS_LAYER_MASK { get { return (LayerMask)(1<<LayerMask.NameToLayer(LayerNames.STOP_ON_BOUNDS_LAYER)); } }
    public static LayerMask ARCHI_DROPS_LAYER_MASK { get { return (LayerMask)(1<<LayerMask.NameToLayer(LayerNames.ARCHI_DROP_LAYER)); } }
    public static LayerMask ORTHO_HUD_LAYER_MASK {  get { return (LayerMask)(1<<LayerMask.NameToLayer(LayerNames.ORTHO_HUD_LAYER)); } }
    public static LayerMask PERSP_HUD_LAYER_MASK {  get { return (LayerMask)(1<<LayerMask.NameToLayer(LayerNames.PERSP_HUD_LAYER)); } }
    /// <summary>
    /// These three return int rather than LayerMask; either can be passed where a mask is expected,
    /// because Unity converts between the two.
    /// </summary>
    public static int PROP_LAYER_MASK {  get { return (1<<LayerMask.NameToLayer(LayerNames.PROP_LAYER)); } }
    public static int KNOT_START_LAYER_MASK { get { return (1<<LayerMask.NameToLayer(LayerNames.KNOT_START_LAYER)); } }
    public static int WORLDMAP_VR_BUTTON_LAYER_MASK { get { return (1<<LayerMask.NameToLayer(LayerNames.WORLDMAP_VR_BUTTON_LAYER)); } }

    /// <summary>
    /// The NUM properties give the layer number itself, for example for assigning gameObject.layer,
    /// and -1 for an unknown name.
    /// </summary>
    public static int TERRAIN_LAYER_NUM  {  get { return (LayerMask.NameToLayer(LayerNames.TERRAIN_LAYER)); } }
    public static int DUMMY_TERRAIN_LAYER_NUM  {  get { return (LayerMask.NameToLayer(LayerNames.DUMMY_TERRAIN_LAYER)); } }
    public static int FLOATER_LAYER_NUM    {  get { return (LayerMask.NameToLayer(LayerNames.FLOATER_LAYER)); } }
    public static int ARCHITECT_LAYER_NUM  {  get { return (LayerMask.NameToLayer(LayerNames.ARCHITECT_LAYER)); } }
    /// <summary>
    /// Typed LayerMask but holding the layer number, not a bit mask.
    /// </summary>
    public static LayerMask PICKUP_LAYER_NUM {  get { return (LayerMask)LayerMask.NameToLayer(LayerNames.PICKUP_LAYER); } }
    public static int ORTHO_HUD_LAYER_NUM {  get { return (LayerMask.NameToLayer(LayerNames.ORTHO_HUD_LAYER)); } }
    public static int PERSP_HUD_LAYER_NUM {  get { return (LayerMask.NameToLayer(LayerNames.PERSP_HUD_LAYER)); } }
    public static int PROP_LAYER_NUM {  get { return (LayerMask.NameToLayer(LayerNames.PROP_LAYER)); } }
    public static int KNOT_START_LAYER_NUM {  get { return (LayerMask.NameToLayer(LayerNames.KNOT_START_LAYER)); } }
    public static int WORLDMAP_VR_BUTTON_LAYER_NUM {  get { return (LayerMask.NameToLayer(LayerNames.WORLDMAP_VR_BUTTON_LAYER)); } }
}
