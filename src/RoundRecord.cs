/*
 * Tracks one round's timing and pickups, with a per-player entry keyed by network player; the
 * local player gets one on creation.
 */
using UnityEngine;
using System.Collections.Generic;
using Ionic.Zlib;

public class RoundRecord
{ 
    private List<PickupRecord> pickupRecords = new List<PickupRecord>();
    public float roundStartTime;
    /// <summary>
    /// Positive infinity marks a round still running.
    /// </summary>
    private float roundEndTime = float.PositiveInfinity; 
    public Player winner;
    public Dictionary<NetworkPlayer, PlayerRound> playerRounds = new Dictionary<NetworkPlayer, PlayerRound>();

    public RoundRecord()
    {
        this.roundStartTime = Time.time;
        playerRounds.Add(Network.player, new PlayerRound());
    }

    /// <summary>
    /// Setting true stamps the current time as the end; setting false only logs an error and leaves
    /// the end time unchanged.
    /// </summary>
    public bool RoundOver
    {
        get
        {
            return (this.roundEndTime != float.PositiveInfinity);
        }
        set
        {
            if (value)
            {
                this.roundEndTime = Time.time;
            }
            else
            {
                Debug.LogError("Can't set RoundEnded to true. It don't work that way.");
            }
        }
    }

    /// <summary>
    /// Uses the live time while the round runs: a round started at 10 and read at 25 gives 15, and
    /// once ended at 30 it stays 20.
    /// </summary>
    public float RoundTime
    {
        get
        {
            return (this.RoundEndTime - this.roundStartTime);
        }
    }
    
    public float RoundEndTime
    {
        get
        {
            if (this.roundEndTime == float.PositiveInfinity)
            {
                return Time.time;
            }
            return this.roundEndTime;
        }
        set
        {
            this.roundEndTime = value;
        }
    }
  
    /// <summary>
    /// Counts every record of the type, collected or not, so it is never below NPickupsCollected
    /// for the same type.
    /// </summary>
    public int NPickupsDropped(Pickup.EffectType effectType)
    { 
      int nPickupsDropped = 0;
      foreach (PickupRecord pickupRecord in pickupRecords)
      {
         if (pickupRecord.effectType == effectType)
         {
            nPickupsDropped ++;
         }                  
      }
      return nPickupsDropped;      
    }

    public int NPickupsCollected(Pickup.EffectType effectType)
    { 
      int nPickupsCollected = 0;
      foreach (PickupRecord pickupRecord in pickupRecords)
      {
         if (pickupRecord.collected && pickupRecord.effectType == effectType)
         {
            nPickupsCollected ++;
         }                  
      }
      return nPickupsCollected;      
    }
    
    /// <summary>
    /// The record copies the pickup's state now, so collected is counted as it stood at this call.
    /// </summary>
    public void RecordPickup(Pickup pickup)
    {
   	   pickupRecords.Add(new PickupRecord(pickup));
    }
}
