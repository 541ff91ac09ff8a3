/*
 * Records a pickup as a snapshot of its name, effect type and collected flag, together with a
 * position given as a spline node index and two offsets.
 */
using UnityEngine;

public class PickupRecord
{
   public Pickup pickup;
   public Pickup.Name pickupName;
   public Pickup.EffectType effectType;
   public bool collected;
   public PositionFromSNode positionFromSNode = new PositionFromSNode(0, 0.0f, 0.0f);
   
   /// <summary>
   /// Values are copied when the record is made, so later changes to the pickup, such as being
   /// collected, do not reach it.
   /// </summary>
   public PickupRecord(Pickup pickup)
   {
      this.pickupName = pickup.pickupName;
      this.effectType = pickup.effectType;
      this.collected = pickup.collected;
   }
}

public class PositionFromSNode
{
   public int closestSplineNode;
   public float zOffsetFromSNode;
   public float xOffsetNormalized;
   
   public PositionFromSNode(int closestSplineNode,
                       float zOffsetFromSNode,
                       float xOffsetNormalized)
   {
      this.closestSplineNode = closestSplineNode;
      this.zOffsetFromSNode = zOffsetFromSNode;
      this.xOffsetNormalized = xOffsetNormalized;
   }
}
