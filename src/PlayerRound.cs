/*
 * Holds one player's share of a round: their network player, pickup records, victory flag and
 * character.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerRound
{
    public NetworkPlayer player;
    public List<PickupRecord> pickupRecords = new List<PickupRecord>();
    public bool victory;
    public PLAYER_TYPE character;

    /// <summary>
    /// Counts the collected records whose effect type matches.
    /// </summary>
    public int NPickupsCollected(Pickup.EffectType effectType)
    { 
      int count = 0;
      foreach (PickupRecord pickupRecord in pickupRecords)
      {
         if (pickupRecord.effectType == effectType && pickupRecord.collected)
         {
            count ++;
         }                  
      }
      return count;      
    }
}
