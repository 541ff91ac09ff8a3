/*
 * Flies a camera around the selected scene object while the playback screen is shown. Keys move a
 * world-space offset from the object along the camera's own axes, and mouse motion builds Euler
 * angles. Rotation either follows the object or stays in world space, depending on lockCameraRot.
 */
using UnityEngine;

public class SceneObjectViewer : MonoBehaviour {
    public static SceneObjectViewer me;
    public bool lockCameraRot = false;
    public SceneObject currentSceneObject;
    public Vector3 tOffset = new Vector3(0,0,-50);
    public Vector3 rOffset = new Vector3();
    public float movementSpeed = 1f;
    public float sensitivityX = 1F;
    public float sensitivityY = 1F;

    public float minimumX = -360F;
   public float maximumX = 360F;

    public float minimumY = -60F;
    public float maximumY = 60F;

    /// <summary>
    /// Exposes this instance through the static me field so other code can reach the viewer.
    /// </summary>
    void Awake(){
        me = this;
    }

    void Update(){
        // Input is ignored on every screen except the playback screen.
        if(GUIController.me.currentScreen != PlayRecordingScreen.me){
            return;
        }
        Vector3 coordOffset = Vector3.zero;
        if(Input.GetKey(KeyCode.W)){
            coordOffset.z ++;
        }
        if(Input.GetKey(KeyCode.S)){
            coordOffset.z--;
        }
        if(Input.GetKey(KeyCode.A)){
            coordOffset.x--;
        }
        if(Input.GetKey(KeyCode.D)){
            coordOffset.x++;
        }
        if(Input.GetKey(KeyCode.R)){
            coordOffset.y++;
        }
        if(Input.GetKey(KeyCode.F)){
            coordOffset.y--;
        }
        // The key axes are mapped onto the camera's current right, up and forward directions, so
        // movement follows where the camera faces.
        Vector3 moveOffset = (-transform.right.normalized * coordOffset.x) + (coordOffset.y * transform.up.normalized) + (coordOffset.z * transform.forward.normalized);
        moveOffset *= movementSpeed;
        tOffset = tOffset + moveOffset;
        if(!(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))){
            // Mouse deltas are divided by the sensitivity, so a larger value turns the camera more
            // slowly. Holding either Alt key freezes the rotation.
            rOffset = new Vector3(rOffset.x + Input.GetAxis("Mouse Y") / sensitivityY, rOffset.y - Input.GetAxis("Mouse X") / sensitivityX, 0);
        }
        if(currentSceneObject != null){
            transform.position = currentSceneObject.transform.position + tOffset;
            if(lockCameraRot){
                // Composes the object's rotation with the offset, so the camera turns with the
                // object; otherwise the angles are applied in world space.
                transform.rotation = currentSceneObject.transform.rotation * Quaternion.Euler(rOffset);
            }else{
                transform.eulerAngles = rOffset;
            }
        }
    }
}
