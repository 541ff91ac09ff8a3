/*
 * Builds a tree of track motifs from the GameObject hierarchy: each Motif's parent is the Motif on
 * its transform parent, and its sub-motifs are its Motif children sorted by name. Most settings
 * either fall back to the parent's or combine with them, so leaves inherit from their ancestors.
 * These include scale, offset, LOD set, caps, spouts, physics, section lists and transitions. A
 * MotifInstruction asks a leaf for its length and, through GetNext, for the next leaf to pave,
 * while a MotifCoutner carries repeat state up the tree. Many lookups are cached in private fields
 * that Reset clears, and JSON and Create turn a tree into nested JSON objects and back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



public class Motif : MonoBehaviour
{
    /// <summary>
    /// SEQUENCE steps through sub-motifs in name order and RANDOM picks them at random. For length,
    /// RANDOM also sums the widths of randomly chosen loops (see GetLength and GetNext).
    /// </summary>
    public enum SwitchType { SEQUENCE, RANDOM }
    /// <summary>
    /// Slash-joined chain of names from the root, filled by SetUpPaths and used to refer to motifs
    /// in saved transitions and in instructions.
    /// </summary>
    public string path;
    
    public LODSet lodSet;
    
    /// <summary>
    /// Own graphics sections; Sections merges the enabled ones into a copy of the parent's merged
    /// list, using each one's LOD level.
    /// </summary>
    public List<SectionInfo> graphics = new List<SectionInfo>();
    
    /// <summary>
    /// Only the first entry is read, through the Physics property; an empty array defers to the
    /// parent.
    /// </summary>
    public SectionInfo[] physics = new SectionInfo[0];
    
    /// <summary>
    /// Empty cap and spout arrays inherit the parent's lists through EndCaps, FrontCaps and Spouts.
    /// </summary>
    public Motif[] endCap = new Motif[0];
    
    public Motif[] frontCap = new Motif[0];
    
    public Motif[] spout = new Motif[0];
    
    public Vector3 offset;
    
    public Vector3 scale = Vector3.one;
    
    public bool adjustUVs = false;
    
    public float propLimit = 1f;
    
    public List<PropData> props = new List<PropData>();
    
    public List<Drop> drops = new List<Drop>();
    
    public SwitchType switchType;
    /// <summary>
    /// Bounds for MotifCoutner's repeat count: choice is drawn from low inclusive to high exclusive
    /// and then raised to at least 1.
    /// </summary>
    public int low, high;
    
    /// <summary>
    /// Parallel to transitionDefinitions: the motif at index i here is reached through the
    /// transition motif at the same index there (see GetTransition).
    /// </summary>
    public List<Motif> transitionDestinations = new List<Motif>();
    
    public List<Motif> transitionDefinitions = new List<Motif>();
    
    /// <summary>
    /// Cached result of Sections; not serialized, so it is rebuilt after load, and Reset clears it.
    /// </summary>
    [System.NonSerialized]
    List<SectionInfo> _sectionMerge = null;
    
    public static float defaultTransitionWidth = 4;
    
    /// <summary>
    /// Multiplies scales component-wise up the ancestor chain. For example, a root parent (2,1,1)
    /// and an own scale of (1,3,1) give (2,3,1).
    /// </summary>
    public Vector3 Scale
    {
        get
        {
            if (parent != null)
            {
                return Vector3.Scale(parent.Scale, scale);
            }
            else
            {
                return scale;
            }
        }
    }
    
    public float PropLimit
    {
        get
        {
            if (parent != null)
            {
                return propLimit * parent.propLimit;
            }
            else
            {
                return propLimit;
            }
        }
    }
    
    /// <summary>
    /// Sums offsets up the ancestor chain, so a child offset (0,1,0) under a root parent at (0,0,2)
    /// returns (0,1,2).
    /// </summary>
    public Vector3 Offset
    {
        get
        {
            if (parent != null)
            {
                return parent.Offset + offset;
            }
            else
            {
                return offset;
            }
        }
    }
    
    /// <summary>
    /// Resolved lazily from the transform's parent and then cached. When that parent has no Motif,
    /// the lookup repeats on every access and returns null.
    /// </summary>
    public Motif parent
    {
        get
        {
            if (_parent == null && transform.parent)
            {
                _parent = transform.parent.GetComponent<Motif>();
            }
            return _parent;
        }
    }
    
    /// <summary>
    /// Collects the Motif components below this one and keeps only those whose parent is this
    /// motif, i.e. direct children. It sorts them by name so sequences and paths get a stable
    /// order, and caches the result until Reset.
    /// </summary>
    public Motif[] subMotifs
    {
        get
        {
            if (subs == null)
            {
                List<Motif> subList = new List<Motif>();
                foreach (Motif mo in this.GetComponentsInChildren<Motif>())
                {
                    if(mo != this && mo.parent == this) subList.Add(mo);
                }
                subList.Sort(delegate(Motif a, Motif b) {
                    return a.name.CompareTo(b.name);
                });
                subs = subList.ToArray();
            }
            return subs;
        }
    }
    
    Motif _parent;
    
    Motif[] subs;
    
    /// <summary>
    /// Walks up until a motif with its own lodSet is found; returns null at the root when none is
    /// set.
    /// </summary>
    public LODSet LODSet
    {
        get
        {
            if (parent && lodSet == null)
            {
                return parent.LODSet;
            }
            return lodSet;
        }
    }
    
    /// <summary>
    /// Each read draws a new random active end cap, so keep the result if it must stay the same.
    /// </summary>
    public Motif EndCap
    {
        get
        {
            return GetRandomMotif(EndCaps);
        }
    }
    
    public Motif[] EndCaps
    {
        get
        {
            if (parent && endCap.Length == 0)
            {
                return parent.EndCaps;
            }
            return endCap;
        }
    }
    
    public Motif FrontCap
    {
        get
        {
            return GetRandomMotif(FrontCaps);
        }
    }
    
    public Motif[] FrontCaps
    {
        get
        {
            if (parent && frontCap.Length == 0)
            {
                return parent.FrontCaps;
            }
            return frontCap;
        }
    }
    
    public Motif Spout
    {
        get
        {
            return GetRandomMotif(Spouts);
        }
    }
    
    public Motif[] Spouts
    {
        get
        {
            if (parent && spout.Length == 0)
            {
                return parent.Spouts;
            }
            return spout;
        }
    }
    /// <summary>
    /// Compares against the inherited spout list, so a spout set only on an ancestor still matches.
    /// </summary>
    public bool HasSpout(Motif test)
    {
        foreach(Motif m in Spouts)
        {
            if (m == test) return true;
        }
        return false;
    }
    
    /// <summary>
    /// Returns this motif's first physics section, else the nearest ancestor's, else null.
    /// </summary>
    public SectionInfo Physics
    {
        get
        {
            if (physics.Length > 0)
            {
                return physics[0];
            }
            if (parent)
            {
                return parent.Physics;
            }
            return null;
        }
    }
    SectionInfo theSection;
    
    /// <summary>
    /// The last entry of Sections, cached on the first read that finds it non-empty; null while
    /// Sections is empty.
    /// </summary>
    public SectionInfo TheSection
    {
        get
        {
            if (theSection == null && Sections.Count > 0) theSection = Sections[Sections.Count-1];
            return theSection;
        }
        
    }
    
    /// <summary>
    /// Rebuilds only when the cache is null. It copies the parent's merged list, then adds each
    /// non-null, enabled graphics section through AddAtIndex, using its LODLevel as the index.
    /// Elsewhere, entry i is read as LOD level i.
    /// </summary>
    public List<SectionInfo> Sections
    {
        get
        {
            if (_sectionMerge == null)
            {
                if (parent != null)
                {
                    _sectionMerge = new List<SectionInfo>(parent.Sections);
                }
                else
                {
                    _sectionMerge = new List<SectionInfo>();
                }
                for (int i = 0; i < graphics.Count; i++)
                {
                    if (graphics[i] != null && graphics[i].enabled)
                    {
                        _sectionMerge.AddAtIndex(graphics[i], graphics[i].LODLevel);
                    }
                }
            }
            return _sectionMerge;
        }
    }
    
    /// <summary>
    /// A motif with no destinations of its own uses its parent's table. Otherwise it checks the
    /// target and then each ancestor of the target, so a transition set for a group covers all of
    /// that group's descendants. For example, destinations [A] with definitions [T] return T for
    /// any motif under A. Returns null when nothing matches.
    /// </summary>
    public Motif GetTransition(Motif to)
    {
        if (parent && transitionDestinations.Count == 0)
        {
            return parent.GetTransition(to);
        }
        while (to != null)
        {
            if (transitionDestinations.Contains(to))
            {
                return transitionDefinitions[transitionDestinations.IndexOf(to)];
            }
            to = to.parent;
        }
        return null;
    }
    
    /// <summary>
    /// Descends by picking a random sub-motif at each level until it reaches one with no subs, so
    /// each call can return a different leaf.
    /// </summary>
    public Motif GetLeaf()
    {
        if (subMotifs.Length == 0)
        {
            return this;
        }
        else
        {
            Motif m = subMotifs[Random.Range(0, subMotifs.Length)];
            if (m != null)
            {
                return m.GetLeaf();
            }
        }
        return null;
    }
    
    /// <summary>
    /// All leaves under this motif in name-sorted, depth-first order, or just this motif when it
    /// has no subs; cached until Reset.
    /// </summary>
    public List<Motif> LeafList
    {
        get
        {
            if (leafList == null)
            {
                leafList = new List<Motif>();
                if (subMotifs.Length > 0)
                {
                    foreach (Motif mo in subMotifs)
                    {
                        if (mo != this)
                        {
                            leafList.AddRange(mo.LeafList);
                        }
                    }
                }
                else
                {
                    leafList.Add(this);
                }
            }
            return leafList;
        }
    }
    List<Motif> leafList;
    
    /// <summary>
    /// Draws without replacement from a copy of the collection and discards inactive picks, so it
    /// stops after at most Count draws. Returns null for an empty collection or one with no active
    /// motif.
    /// </summary>
    public static Motif GetRandomMotif(ICollection<Motif> collection)
    {
        List<Motif> list = new List<Motif>(collection);
        Motif chosenMotif = null;
        while (chosenMotif == null && list.Count > 0)
        {
            chosenMotif = list[Random.Range(0, list.Count)];
            list.Remove(chosenMotif);
            if (!chosenMotif.gameObject.activeSelf)
            {
                chosenMotif = null;
            }
        }
        if (chosenMotif != null)
        {
            return chosenMotif;
        }
        return null;
    }
    
    /// <summary>
    /// Cached per instruction. The cache is dropped when a different instruction asks or when the
    /// instruction's cap presence no longer matches withCap. A cached value of zero is always
    /// recomputed.
    /// </summary>
    public float GetLength(MotifInstruction instruction)
    {
        if (instruction != this.lengthOf || instruction.chosenCap != this.withCap)
        {
            length = 0;
            lengthOf = instruction;
        }
        if (length == 0)
        {
            // RANDOM sums, once per repeat, the widths of the first section's loops picked by the
            // instruction's randomSequence. Otherwise each repeat adds SimpleLength, so choice 3
            // with SimpleLength 4 gives 12.
            switch (switchType)
            {
                case SwitchType.RANDOM:
                    {
                        for (int i = 0; i < instruction.counter.choice; i++)
                        {
                            this.length += this.Sections[0].GetSectionWidth(instruction.randomSequence[i]);
                        }
                        break;
                    }
                default:
                    {
                        for (int i = 0; i < instruction.counter.choice; i++)
                        {
                            this.length += SimpleLength;
                        }
                        break;
                    }
            }
            // A chosen cap adds its CapLength plus the width of loop 0 of the instruction motif's
            // TheSection.
            if (instruction.chosenCap)
            {
                withCap = true;
                this.length += instruction.chosenCap.CapLength;
                this.length += instruction.Motif.TheSection.GetSectionWidth(0);
            }
            else
            {
                withCap = false;
            }
        }
        return this.length;
    }
    float length;
    bool withCap;
    MotifInstruction lengthOf;
    
    /// <summary>
    /// Lazily taken from TheSection.Length. Zero marks the value as not yet computed, so a real
    /// zero is looked up again on every read.
    /// </summary>
    public float SimpleLength
    {
        get
        {
            if (sLength == 0)
            {
                SectionInfo sinfo = TheSection;
                if(sinfo != null) sLength = sinfo.Length;
            }
            return sLength;
        }
    }
    /// <summary>
    /// Cache read by both SimpleLength and CapLength; zero means unset, and Reset clears it.
    /// </summary>
    public float sLength;
    
    public float CapLength
    {
        get
        {
            if (sLength == 0 && TheSection != null)
            {
                sLength = TheSection.CapLength;
            }
            return sLength;
        }
    }
    
    /// <summary>
    /// Returns the motif to pave after this one, tracking this motif in counter and the parent's
    /// progress in counter.parent (created on demand). Under a RANDOM parent, each call counts one
    /// pick and returns a random sibling until count exceeds choice. Under a SEQUENCE parent,
    /// subPointer walks the siblings and each wrap counts one pass, so siblings a, b with choice 1
    /// give a, b, a, b and then move up. Moving up applies the same rule one level higher, and the
    /// root returns itself. Callers descend to a leaf with GetLeaf.
    /// </summary>
    public Motif GetNext(MotifCoutner counter)
    {
        // so we have this counter object that keeps track of how many times we are in, iterating through
        counter.repeatLoopCount = 0;
        if (parent != null)
        {
            if (counter.parent == null)
            {
                counter.parent = new MotifCoutner(parent);
            }
            switch (parent.switchType)
            {
                case SwitchType.RANDOM:
                    {
                        counter.parent.count++;
                        if (counter.parent.count > counter.parent.choice)
                        {
                            counter.longLoopCount = 0;
                            return parent.GetNext(counter.parent);
                        }
                        else
                        {
                            return parent.subMotifs[Random.Range(0, parent.subMotifs.Length)];
                        }
                    }
                default:
                    {

                        if (counter.parent.subPointer >= parent.subMotifs.Length)
                        {
                            counter.parent.count++;
                            counter.longLoopCount = 0;
                            counter.parent.subPointer = 0;
                            if (counter.parent.count > counter.parent.choice)
                            {
                                return parent.GetNext(counter.parent);
                            }
                        }
                        return parent.subMotifs[counter.parent.subPointer++];
                    }
            }
        }
        else
        {
            return this;
        }
    }

    /// <summary>
    /// Gives each motif in the tree a path of ancestor names, each followed by '/', such as
    /// Root/Rocks/, and registers it in allMotifs. A later motif with the same path overwrites the
    /// earlier entry.
    /// </summary>
    public void SetUpPaths(Dictionary<string, Motif> allMotifs, string path = "")
    {
        path = path + name + "/";
        this.path = path;
        allMotifs[path] = this;
        foreach (Motif sm in subMotifs)
        {
            sm.SetUpPaths(allMotifs, path);
        }
    }
    
    /// <summary>
    /// Clears the cached sections, subs, leaf list and length, and resets each prop. resetChildren
    /// also clears every sub-motif, while propagateUp clears each ancestor without touching its
    /// other children. Caps and spouts are reset in every case, with resetChildren passed on.
    /// </summary>
    public void Reset(bool resetChildren = false, bool propagateUp = false)
    {
        sLength = 0;
        
        subs = null;
        _sectionMerge = null;
        leafList = null;
        
        foreach(PropData p in props) 
        {
            p.Reset();
        }

        if (resetChildren)
        {
            foreach (Motif child in subMotifs)
            {
                child.Reset(resetChildren);
            }
        }
        if (propagateUp && parent != null)
        {
            parent.Reset(false, true);
        }
        foreach (Motif child in endCap)
        {
            child.Reset(resetChildren);
        }
        foreach (Motif child in frontCap)
        {
            child.Reset(resetChildren);
        }
        foreach (Motif child in spout)
        {
            child.Reset(resetChildren);
        }
    }
    
    public delegate void MotifDo(Motif current);
    
    /// <summary>
    /// Pre-order walk: action runs on this motif before its name-sorted sub-motifs.
    /// </summary>
    public void DoTreeRecur(MotifDo action)
    {
        action.Invoke(this);
        foreach (Motif mot in subMotifs)
        {
            mot.DoTreeRecur(action);
        }
    }
    
    /// <summary>
    /// Serialises this motif and its subs, leaving out fields that equal their defaults; Create
    /// keeps the defaults for missing keys.
    /// </summary>
    public JSONObject JSON()
    {
        // Caps and spouts are saved as indices into the nearest ancestor TrackType's arrays, so
        // that type is searched for first. IndexOf gives -1 for a motif that is not in its array.
        TrackType myType = null;
        Transform pObj = transform.parent;
        while (pObj)
        {
            myType = pObj.GetComponent<TrackType>();
            if (myType != null)
            {
                break;
            }
            pObj = pObj.parent;
        }

        return JSONObject.Create(motif =>
        {
        
            motif.AddField("name", this.name);
            if(offset != Vector3.zero)
            {
                motif.AddField("offset", JSONTemplates.FromVector3(offset));
            }
            if(scale != Vector3.one)
            {
                motif.AddField("scale", JSONTemplates.FromVector3(scale));
            }
            if(adjustUVs)
            {
                motif.AddField("adjustUVs", adjustUVs);
            }
            if(switchType != SwitchType.SEQUENCE)
            {
                motif.AddField("switchType", switchType.ToString());
            }
            if(low != 0)
            {
                motif.AddField("low", low);
            }
            if(high != 0)
            {
                motif.AddField("high", high);
            }
            if (this.graphics.Count > 0)
            {
                motif.AddField("gra", (JSONObject graphics) =>
                    {
                        foreach(SectionInfo sec in this.graphics)
                        {
                            graphics.Add(sec.JSON());
                        }
                    }
                );
            }
            if (this.physics.Length > 0)
            {
                // Writes only physics[0], read through the Physics property.
                motif.AddField("phy", (JSONObject physics) =>
                    {
                        physics.Add(Physics.JSON());
                    }
                );
            }

            if (myType != null)
            {
                if (this.frontCap.Length > 0)
                {
                    motif.AddField("fCap", (JSONObject frontCap) =>
                        {
                            foreach(Motif m in this.frontCap)
                            {
                                frontCap.Add(System.Array.IndexOf(myType.frontCaps, m));
                            }
                        }
                    );
                }
                if (this.endCap.Length > 0)
                {
                    motif.AddField("eCap", (JSONObject endCap) =>
                        {
                            foreach(Motif m in this.endCap)
                            {
                                endCap.Add(System.Array.IndexOf(myType.endCaps, m));
                            }
                        }
                    );
                }
                if (this.spout.Length > 0)
                {
                    motif.AddField("spout", (JSONObject spout) =>
                        {
                            foreach(Motif m in this.spout)
                            {
                                spout.Add(System.Array.IndexOf(myType.spouts, m));
                            }
                        }
                    );
                }
            }
            else if(this.frontCap.Length > 0 || this.endCap.Length > 0 || this.spout.Length > 0)
            {
                Debug.LogWarning("can't save " + this + " caps/spout , can't find TrackType", this);
            }

            if (this.props.Count > 0)
            {
                motif.AddField("props", (JSONObject props) =>
                    {
                        foreach (PropData pd in this.props)
                        {
                            props.Add(pd.JSON());
                        }
                    }
                );
            }
            // Transitions are stored by path, so SetUpPaths must have run first. The two lists are
            // written only when both are non-empty.
            if (transitionDefinitions.Count > 0 && transitionDestinations.Count > 0)
            {
                motif.AddField( "transDefs", (JSONObject transDefs) =>
                    {
                        foreach(Motif mo in transitionDefinitions)
                        {
                            transDefs.Add(mo.path);
                        }
                    }
                );
                motif.AddField( "transDests", (JSONObject transDests) =>
                    {
                        foreach(Motif mo in transitionDestinations)
                        {
                            transDests.Add(mo.path);
                        }
                    }
                );
            }

            
            if(this.subMotifs.Length > 0)
            {
                motif.AddField("subs", (JSONObject subMotifs) =>
                    {
                        foreach(Motif sm in this.subMotifs)
                        {
                            subMotifs.Add(sm.JSON());
                        }
                    }
                );
            }
        });
    }
    
    /// <summary>
    /// Builds a new GameObject under parent, attaches a Motif filled from data, then creates the
    /// subs as its children, so their parent link comes from the hierarchy. Cap and spout indices
    /// are looked up in type's arrays, so type must be given when those keys exist. Keys absent
    /// from data leave the field defaults.
    /// </summary>
    public static Motif Create(JSONObject data, Transform parent = null, TrackType type = null)
    {
        GameObject go = new GameObject();
        go.transform.parent = parent;
        data.GetField("name", 
            (obj) => {
                go.name = obj.str;
            },
            (name) => {
                Debug.LogWarning("Error setting up Motif.  It should have a name");
            }
        );
        Motif motif = go.AddComponent<Motif>();

        if(data["offset"])
        {
            motif.offset = JSONTemplates.ToVector3(data["offset"]);
        }
        if(data["scale"])
        {
            motif.scale = JSONTemplates.ToVector3(data["scale"]);
        }
        data.GetField(ref motif.adjustUVs, "adjustUVs");
        if(data["switchType"])
        {
            // Enum.Parse throws for a name that is not in SwitchType.
            motif.switchType = (SwitchType)System.Enum.Parse(typeof(SwitchType), data["switchType"].str);
        }
        data.GetField(ref motif.low, "low");
        data.GetField(ref motif.high, "high");

        data.GetField("gra", (obj) => {
            motif.graphics = new List<SectionInfo>(obj.list.Count);
            for(int i=0; i<obj.list.Count; i++)
            {
                motif.graphics.Add(new SectionInfo(obj[i]));
            }
        });
        
        data.GetField("phy", (obj) => {
            motif.physics = new SectionInfo[1];
            motif.physics[0] = new SectionInfo(obj);
        });

        data.GetField("fCap", (obj) => {
            motif.frontCap = new Motif[obj.list.Count];
            for (int i = 0; i < obj.list.Count; i++)
            {
                motif.frontCap[i] = type.frontCaps[(int)obj[i].n];
            }
        });
        
        data.GetField("eCap", (obj) => {
            motif.endCap = new Motif[obj.list.Count];
            for (int i = 0; i < obj.list.Count; i++)
            {
                motif.endCap[i] = type.endCaps[(int)obj[i].n];
            }
        });
        
        data.GetField("spout", (obj) => {
            motif.spout = new Motif[obj.list.Count];
            for (int i = 0; i < obj.list.Count; i++)
            {
                motif.spout[i] = type.spouts[(int)obj[i].n];
            }
        });
        
        data.GetField("props", (obj) => {
            foreach(JSONObject pd in obj.list)
                motif.props.Add(new PropData(pd));
        });
        
        data.GetField("subs", (obj) => {
            foreach(JSONObject m in obj.list)
            {
                Create(m, go.transform, type);
            }
        });
        
        return motif;
    }
    
    /// <summary>
    /// Replaces any existing piece holder and prefers a Paver on an object named Builder over
    /// GameController.MainPaver. It queues one instruction for a random leaf with a cap and spout,
    /// moves the paver forward by length, and runs one Update to pave.
    /// </summary>
    public void Preview(float length = 500)
    {
        GameObject found = GameObject.Find(Paver.pieceHolderName);
        if (found)
        {
            // Destroy is not allowed outside play mode, so the editor path uses DestroyImmediate.
            if (Application.isPlaying)
            {
                Destroy(found);
            }
            else
            {
                DestroyImmediate(found);
            }
        }
        Paver paver = GameController.MainPaver;
        if (GameObject.Find("Builder") && GameObject.Find("Builder").GetComponent<Paver>())
        {
            paver = GameObject.Find("Builder").GetComponent<Paver>();
        }
        if (paver)
        {
            paver.transform.position = Vector3.zero;
            paver.Reset(false);
            paver.AddInstruction(new MotifInstruction(paver, GetLeaf(), true, true));
            paver.NextSection();
            paver.transform.position += length * Vector3.forward;

            paver.Update();
        }
        else
        {
            Debug.LogWarning("Sorry, can't preview, can't find paver");
        }
    }
    
    /// <summary>
    /// Same setup as Preview, then steps the paver through the vectors from
    /// Curves.GetQuadraticCurveVelocity for a five-point control path sized by length. Each vector
    /// is added to both position and eulerAngles, followed by an Update.
    /// </summary>
    public void PreviewCurve(float length = 500)
    {
        GameObject found = GameObject.Find(Paver.pieceHolderName);
        if (found)
        {
            if (Application.isPlaying)
            {
                Destroy(found);
            }
            else
            {
                DestroyImmediate(found);
            }
        }
        Paver paver = GameController.MainPaver;
        if (GameObject.Find("Builder") && GameObject.Find("Builder").GetComponent<Paver>())
        {
            paver = GameObject.Find("Builder").GetComponent<Paver>();
        }
        if (paver)
        {
            paver.transform.position = Vector3.zero;
            Debug.Log("here is the builder before the curve");
            paver.Reset(false);
            paver.AddInstruction(new MotifInstruction(paver, GetLeaf(), true, true));
            paver.NextSection();
            List<Vector3> controls = new List<Vector3>();
            controls.Add(new Vector3(0,0,0));
            controls.Add(new Vector3(0, 0, length/2f));
            controls.Add(new Vector3(length / 2f, 0, length / 2f));
            controls.Add(new Vector3(length / 2f, 0, length));
            controls.Add(new Vector3(0, 0, length));
            List<Vector3> vels = Curves.GetQuadraticCurveVelocity(5, controls);
            for (int i = 0; i < vels.Count; i++)
            {
                Debug.Log(vels[i]);
                paver.transform.position += vels[i];
                paver.transform.eulerAngles += vels[i];
                paver.Update();
            }

        }
        else
        {
            Debug.LogWarning("Sorry, can't preview, can't find paver");
        }
    }

}
