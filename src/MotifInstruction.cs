/*
 * Holds one paving step for a Paver: a leaf motif, an optional end cap and spout, a MotifCoutner
 * for repeats, and per-part, per-LOD pointers into the loops of the matching sections. The
 * constructor picks the cap and spout, then SetUp sizes the pointer arrays and counter before
 * Length is read, because GetLength needs the counter and randomSequence. GetSectionInfo caches
 * the last section looked up, and loopData, Loop and sectionWidth read that cache right after
 * calling it. GetNext builds the following instruction and hands it the parent counter and pointer
 * state, while MotifCoutner draws a repeat count per motif.
 */
using UnityEngine;

[System.Serializable]
public class MotifInstruction
{
    public Color color;
    
    public string name;
    
    [HideInInspector]
    public bool showInspector = false;

    /// <summary>
    /// Order matters: chosenCap and chosenSpout must be set before SetUp sizes their pointer
    /// arrays, and SetUp must create the counter before Length is computed into distance.
    /// </summary>
    public MotifInstruction(Paver paver, Motif motif, bool chooseCap, bool chooseSpout)
    {
        name = motif.name;
        this.motif = motif;
        if (chooseCap) chosenCap = motif.EndCap;
        if (chooseSpout) ChooseSpout();
        path = motif.path;
        SetUp(paver);
        distance = Length;
        InstructionID = nextInstructionID++;
        color = new Color(Random.value, Random.value, Random.value, .5f);
    }
    
    /// <summary>
    /// Shared by all instructions, so each new instruction takes the next ID.
    /// </summary>
    public static int nextInstructionID;
    
    public int InstructionID;
    
    public string path;
    public Motif motif;
    
    /// <summary>
    /// Restores motif from TrackData.me.allMotifs by path when the reference is null or destroyed;
    /// returns null when neither is available.
    /// </summary>
    public Motif Motif
    {
        get
        {
            if (!motif && TrackData.me && TrackData.me.allMotifs.ContainsKey(path))
            {
                motif = TrackData.me.allMotifs[path];
            }
            return motif;
        }
        set
        {
            motif = value;
        }
    }
    
    public float transitionPoint = 0f;
    
    public float startNextSpout = float.NegativeInfinity;
    
    public Motif chosenSpout = null;
    
    public Motif chosenCap = null;
    
    /// <summary>
    /// Delegates to the motif's cached GetLength. Without a motif it warns and returns
    /// float.Epsilon rather than zero.
    /// </summary>
    public float Length
    {
        get
        {
            if (Motif != null)
            {
                return Motif.GetLength(this);
            }
            else
            {
                Debug.LogWarning("shit fucked up, checking length on instruction without motif set");
                return float.Epsilon;
            }
        }
    }
    
    /// <summary>
    /// Each part has one pointer per LOD level, sized by SetUpPointer, while physics uses a single
    /// pointer per part. These fields are not serialized, so SetUp must run again after load.
    /// </summary>
    [System.NonSerialized]
    int[] capPointers;
    [System.NonSerialized]
    int[] spoutPointers;
    [System.NonSerialized]
    int[] pointers;
    [System.NonSerialized]
    int capPhysicsPointer = 0;
    [System.NonSerialized]
    int spoutPhysicsPointer = 0;
    [System.NonSerialized]
    int physicsPointer = 0;
    public bool spoutDone = false;
    
    /// <summary>
    /// Returns int.MinValue when the LOD level is beyond the array, and loopData's range check
    /// rejects that value.
    /// </summary>
    public int GetPointer(MESH_PART part, bool physics, int LODLevel)
    {
        if (physics)
        {
            switch (part)
            {
                case MESH_PART.CAP:
                    return capPhysicsPointer;
                case MESH_PART.SPOUT:
                    return spoutPhysicsPointer;
                case MESH_PART.SECTION:
                    return physicsPointer;
            }
        }
        else
        {
            switch (part)
            {
                case MESH_PART.CAP:
                    if (capPointers.Length > LODLevel)
                    {
                        return capPointers[LODLevel];
                    }
                    break;
                case MESH_PART.SPOUT:
                    if (spoutPointers.Length > LODLevel)
                    {
                        return spoutPointers[LODLevel];
                    }
                    break;
                case MESH_PART.SECTION:
                    if (pointers.Length > LODLevel)
                    {
                        return pointers[LODLevel];
                    }
                    break;
            }
        }
        return int.MinValue;
    }
    
    /// <summary>
    /// Writes beyond an array's LOD range are ignored, but physics pointers accept any LOD level.
    /// </summary>
    public void SetPointer(int value, MESH_PART part, bool physics, int LODLevel)
    {
        if (physics)
        {
            switch (part)
            {
                case MESH_PART.CAP:
                    capPhysicsPointer = value;
                    break;
                case MESH_PART.SPOUT:
                    spoutPhysicsPointer = value;
                    break;
                case MESH_PART.SECTION:
                    physicsPointer = value;
                    break;
            }
        }
        else
        {
            switch (part)
            {
                case MESH_PART.CAP:
                    if (LODLevel < capPointers.Length)
                    {
                        capPointers[LODLevel] = value;
                    }
                    break;
                case MESH_PART.SPOUT:
                    if (LODLevel < spoutPointers.Length)
                    {
                        spoutPointers[LODLevel] = value;
                    }
                    break;
                case MESH_PART.SECTION:
                    if (LODLevel < pointers.Length)
                    {
                        pointers[LODLevel] = value;
                    }
                    break;
            }
        }
    }
    
    /// <summary>
    /// Cache key for GetSectionInfo: the last part, physics flag and LOD level. The float.MinValue
    /// start and a null lastInfo both force a lookup.
    /// </summary>
    SectionInfo lastInfo = null;
    MESH_PART lastPartInfo;
    float lastLODLevelInfo = float.MinValue;
    bool lastPhysicsInfo = false;
    /// <summary>
    /// Recomputes only when the part, physics flag or LOD level changed, or when the last result
    /// was null. It returns null when the selected motif is missing or has no section at that LOD
    /// level, and it reads the motif field directly, not the Motif property.
    /// </summary>
    public SectionInfo GetSectionInfo(MESH_PART part, bool physics, int LODLevel)
    {
        if (lastInfo == null || part != lastPartInfo || lastLODLevelInfo != LODLevel || physics != lastPhysicsInfo)
        {
            lastLODLevelInfo = LODLevel;
            lastPhysicsInfo = physics;
            lastPartInfo = part;
            switch (part)
            {
                case MESH_PART.SECTION:
                    if (motif)
                    {
                        if (physics)
                        {
                            lastInfo = motif.Physics;
                        }
                        else if (motif.Sections.Count > LODLevel)
                        {
                            lastInfo = motif.Sections[LODLevel];
                        }
                        else
                        {
                            lastInfo = null;
                        }
                    }
                    else
                    {
                        lastInfo = null;
                    }
                    break;
                case MESH_PART.CAP:
                    if (chosenCap)
                    {
                        if (physics)
                        {
                            lastInfo = chosenCap.Physics;
                        }
                        else if (chosenCap.Sections.Count > LODLevel)
                        {
                            lastInfo = chosenCap.Sections[LODLevel];
                        }
                        else
                        {
                            lastInfo = null;
                        }
                    }
                    else
                    {
                        lastInfo = null;
                    }
                    break;
                case MESH_PART.SPOUT:
                    if (chosenSpout)
                    {
                        if (physics)
                        {
                            lastInfo = chosenSpout.Physics;
                        }
                        else if (chosenSpout.Sections.Count > LODLevel)
                        {
                            lastInfo = chosenSpout.Sections[LODLevel];
                        }
                        else
                        {
                            lastInfo = null;
                        }
                    }
                    else
                    {
                        lastInfo = null;
                    }
                    break;
            }
        }
        return lastInfo;
    }
    
    /// <summary>
    /// Choosing again replaces the earlier spout after a warning; SetUpPointer for SPOUT then has
    /// to size the new spout's pointers.
    /// </summary>
    public void ChooseSpout()
    {
        if (chosenSpout)
        {
            Debug.LogWarning("Warning, choosing spout twice on " + path);
        }
        chosenSpout = Motif.Spout;
    }
    
    /// <summary>
    /// Reads the loop entry at the part's current pointer from lastInfo, which GetSectionInfo has
    /// just set. Out-of-range pointers, including int.MinValue, are logged and return null.
    /// </summary>
    public LoopData loopData(MESH_PART part, bool physics, int LODLevel)
    {
        if (GetSectionInfo(part, physics, LODLevel) != null)
        {
            int p = GetPointer(part, physics, LODLevel);
            if (p < lastInfo.loops.Length && p > -1)
            {
                return lastInfo.loops[p];
            }
            else
            {
                Debug.Log(path + ", " + part + ", " + physics + ", " + LODLevel + ", " + GetPointer(part, physics, LODLevel));
            }
        }
        return null;
    }
    
    /// <summary>
    /// Needs TrackData.me and a kernel with a template for the loop data; in that case it returns
    /// the kernel loop at that entry's loopPointer, and null otherwise.
    /// </summary>
    public SLoop Loop(MESH_PART part, bool physics, int LODLevel)
    {
        if (GetSectionInfo(part, physics, LODLevel) != null)
        {
            if (loopData(part, physics, LODLevel) != null)
            {
                if (TrackData.me)
                {
                    TBKernel k = lastInfo.GetKernel(loopData(part, physics, LODLevel));
                    if (k != null)
                    {
                        if (k.template != null)
                        {
                            return k.loops[loopData(part, physics, LODLevel).loopPointer];
                        }
                    }
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Width of the loop at the current pointer, or float.Epsilon when no section is found or the
    /// pointer is past the last loop.
    /// </summary>
    public float sectionWidth(MESH_PART part, bool physics, int LODLevel)
    {
        if (GetSectionInfo(part, physics, LODLevel) != null)
        {
            int p = GetPointer(part, physics, LODLevel);
            if (p < lastInfo.loops.Length)
            {
                return lastInfo.GetSectionWidth(p);
            }
        }
        return float.Epsilon;
    }
    
    public int[] randomSequence;
    public float distance;

    Paver paver;
    public MotifCoutner counter;
    public MotifInstruction nextSpoutInstruction;
    float length;

    /// <summary>
    /// Fills path from motif when it is empty, and keeps an existing counter unless its choice is
    /// 0, which is treated as unset.
    /// </summary>
    public void SetUp(Paver paver)
    {
        this.paver = paver;
        if (path == null || string.IsNullOrEmpty(path))
        {
            if (motif)
            {
                path = motif.path;
            }
        }
        if (Motif)
        {
            if (counter == null || counter.choice == 0)
            {
                counter = new MotifCoutner(Motif);
            }

            SetUpPointer(Motif, MESH_PART.SECTION);
            if (chosenCap != null)
            {
                SetUpPointer(chosenCap, MESH_PART.CAP);
            }
            if (chosenSpout != null)
            {
                SetUpPointer(chosenSpout, MESH_PART.SPOUT);
            }

            // RANDOM motifs draw one loop index per repeat from the first section in advance, so
            // choice 3 with 4 loops gives three indices from 0 to 3. GetLength sums the widths of
            // those loops.
            if (motif.switchType == Motif.SwitchType.RANDOM)
            {
                randomSequence = new int[counter.choice];
                for (int i = 0; i < counter.choice; i++)
                {
                    randomSequence[i] = Random.Range(0, motif.Sections[0].loops.Length);
                }
            }
        }
        else
        {
            Debug.LogWarning("No motif for MotifInstruction");
        }
    }
    
    /// <summary>
    /// Allocates one zeroed pointer per entry in source.Sections, discarding earlier positions for
    /// that part.
    /// </summary>
    public void SetUpPointer(Motif source, MESH_PART part)
    {
        switch (part)
        {
            case MESH_PART.CAP:
                capPointers = new int[source.Sections.Count];
                break;
            case MESH_PART.SPOUT:
                spoutPointers = new int[source.Sections.Count];
                break;
            case MESH_PART.SECTION:
                pointers = new int[source.Sections.Count];
                break;
        }
    }
    
    /// <summary>
    /// Creates the instruction for the next leaf without a cap or spout. The object initializer
    /// runs after the constructor, so it replaces the fresh counter's parent with this one's,
    /// keeping the enclosing progress. It also gives the new instruction these same pointer arrays
    /// by reference, so both instructions advance the same positions.
    /// </summary>
    public MotifInstruction GetNext()
    {
        return new MotifInstruction(paver, Motif.GetNext(counter).GetLeaf(), false, false)
        {
            counter = { parent = counter.parent },
            pointers = pointers, 
            spoutPointers = spoutPointers, 
            capPointers = capPointers, 
            capPhysicsPointer = capPhysicsPointer, 
            spoutPhysicsPointer = spoutPhysicsPointer, 
            physicsPointer = physicsPointer
        };
    }
    
    public string PrintPointers()
    {
        string pointerResult = "{";
        pointerResult += pointers.Length;
        return pointerResult;
    }
    
    public override string ToString()
    {
        return Motif.ToString();
    }
}

/// <summary>
/// Repeat state for one motif: choice is how many repeats to make, count how many are done,
/// subPointer the next sibling index in a sequence, and parent the same state for the enclosing
/// motif.
/// </summary>
[System.Serializable]
public class MotifCoutner
{
    public MotifCoutner parent;
    public int choice;
    public int count;
    public int subPointer;
    public int repeatLoopCount;
    public int longLoopCount;
    public int capCount;
    public int spoutCount;
    
    Motif motif;

    public MotifCoutner(Motif motif)
    {
        this.motif = motif;
        Reset();
    }
    
    /// <summary>
    /// Draws choice from low inclusive to high exclusive and raises it to at least 1. For example,
    /// low 2 and high 5 give 2 to 4, and the defaults of 0 and 0 give 1.
    /// </summary>
    public void Reset()
    {
        longLoopCount = 0;
        repeatLoopCount = 0;
        count = 0;
        choice = Random.Range(motif.low, motif.high);
        if (choice < 1)
        {
            choice = 1;
        }
    }

}
