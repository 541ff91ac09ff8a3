using UnityEngine;
public class PlayerIndicator : LookAtConstraint {
  public float invisibleDistance = 15f;
  //True max for alpha = 1
  public float opaqueDistance = 25f;
}
