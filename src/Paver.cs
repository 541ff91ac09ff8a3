/*
 * Grows a core spline behind the moving transform and feeds a queue of motif instructions to mesh
 * builders that build the track up to it. Init creates the spline, the physics builder and the
 * first section. Update adds a joint whenever the object moves past the joint radius, trims the
 * start beyond maxLength, and launches CatchEmUp. CatchEmUp runs the highest-LOD builders, then
 * the other LODs, then physics, and moves through sections with NextSection. SwitchTrackType and
 * AddInstruction fill the queue and schedule spout warnings ahead of time. A Paver with a master
 * acts as a dummy that slides sideways at its master's speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class Paver : MonoBehaviour {

    public delegate void PaverInitHandler();
    public static event PaverInitHandler OnPaverInit;

    public const string pieceHolderName = "Piece Holder"; 

	public float maxLength = 10000;
    public float jointRadius = 4;

    public bool drawCoreSpline = false;
    public Vector3 offset;

    /// <summary>
    /// -1 means no type is chosen yet, so the first SwitchTrackType call is never skipped as a
    /// repeat of the current type.
    /// </summary>
    [System.NonSerialized]
    public int trackType = -1;
    public Vector3 trackScale = Vector3.one;
    public float UVcoeff = 0.02f;

    public bool createDummy = false;
    public Vector3 dummyCamOffset = Vector3.zero;
    public Vector3 dummyScale = Vector3.one;
    public float dummyUV = 0.02f;

    public int startType = 0;
    public static class START { public const int NONE = 0; }

    /// <summary>
    /// pave gates all spline growth in Update; doInit makes the next Update resync lastPosition and
    /// the spline to the transform after BeginPaving.
    /// </summary>
    bool pave = false;
    bool doInit = false;


    public bool doSpout = false;
    public bool animateSpoutUV = false;
    public static bool useLookRotation = false;
    public int triCursor = 0;
    public bool waitOnCursor = true;
    public bool drawMeshes = false;
    public bool DrawLODs = true;
    public bool DrawPhysics = true;

    public bool DoEditor = false;

    public bool PaveOnStart = false;

    public float removeMargin = 15;

    /// <summary>
    /// Builders are kept in LOD order, and NextSection keeps highestLOD on the last builder in the
    /// list.
    /// </summary>
    public List<MeshBuilder> builders = new List<MeshBuilder>();

    public MeshBuilder physicsBuilder;

    /// <summary>
    /// Reused by RemoveEnd to collect the renderers touched by removed loops, so each one is
    /// refreshed once.
    /// </summary>
    private readonly HashSet<SRenderer> updateRenders = new HashSet<SRenderer>();

    public SRenderer currentBaseRenderer;

    public bool switching = false;

    public LODSet currentLODSet;

    [System.NonSerialized]
    public List<MotifInstruction> instructionList = new List<MotifInstruction>();
    /// <summary>
    /// Index of the instruction currently being built, or -1 before the first NextSection; entries
    /// after it are queued ahead.
    /// </summary>
    public int instructionPointer = -1;

    private MotifInstruction lastInstruction;
    private Motif currentSpout;

    /// <summary>
    /// A negative result means no spline exists yet.
    /// </summary>
    public float totalDistanceTraveled {
        get { 
            if (coreSpline != null) {
                return coreSpline.length; 
            } else {
                Debug.LogWarning ("Problem getting total distance traveled.  No CoreSpline");
                return -1;
            }
        }
    }

    public SLoop coreSpline;
    public SVertex junctionVert;

    public Vector3 lastPosition;

    public bool CatchUpLock = false;
    private IEnumerator catchUp;

    public int loopCount;

    /// <summary>
    /// Static, so every Paver shares one holder object, found by name or created in Init.
    /// </summary>
    public static GameObject pieceholder;

    private SVertex currVert;
    /// <summary>
    /// Cleared at the top of each Update, so RemoveMiddle does its work at most once per frame.
    /// </summary>
    private bool removedMiddle = false;

    private int CSVertCounter = 0;

    public static bool LODsAlwaysOn = true;

    private Bounds instrBounds;

    private MotifInstruction currInstruction;

    public Paver master = null;
    public Paver dummy;
    private Vector3 masterLastPosition;

    public int startOfSection = 0;

    /// <summary>
    /// Cleared at the start of each CatchEmUp pass; if something sets it during the pass, the loop
    /// runs again even when NextSection returns false.
    /// </summary>
    public static bool keepGoing;

    void Start()
    {
        doSpout = true;
        if (Application.isPlaying || DoEditor)
        {
            Init();
        }
    }

    /// <summary>
    /// The spline and junctionVert must exist before the physics builder and the first section are
    /// made, since both receive junctionVert.
    /// </summary>
    void Init(bool pickType = true) {
        
        trackType = -1;
        lastInstruction = null;
        currentLODSet = null;

        builders.Clear();

        CatchUpLock = false;

        instructionPointer = -1;
        loopCount = 0;

        coreSpline = SLoop.Create();
        coreSpline.SetUp(transform.position, true, SComponent.ShouldUseObjects, SComponent.ShouldUseObjects);

        junctionVert = coreSpline.begin;
        currVert = coreSpline.begin;
        if (coreSpline.begin.gameObject)
            coreSpline.begin.gameObject.name = "Core Spline Vert 0";
        if (coreSpline.gameObject)
            coreSpline.gameObject.name = "CoreSpline";

        if (!pieceholder) {
            pieceholder = GameObject.Find(pieceHolderName);
            if (!pieceholder) {
                pieceholder = new GameObject(pieceHolderName);
            }
        }

        lastPosition = transform.position;

        physicsBuilder = new MeshBuilder(this, junctionVert, 0f, 1, true, true, true);

        // SwitchTrackType queues the starting motif, then NextSection moves the pointer from -1
        // onto it and creates the LOD builders.
        if (pickType) {
            SwitchTrackType(startType);
			instructionPointer = -1;
            NextSection();
        }

        if (createDummy) {
            // Reuses the old dummy's GameObject but swaps its Paver component for a fresh one that
            // points back at this master.
            GameObject d = dummy ? dummy.gameObject : new GameObject();
            if (dummy) Destroy(dummy);
            dummy = d.AddComponent<Paver>();
            d.name = "PaverDummy";
            dummy.master = this;
            dummy.trackScale = dummyScale;
            dummy.UVcoeff = dummyUV;
            dummy.DrawLODs = false;
            dummy.DrawPhysics = false;
        }

        // Only a dummy has a master: it faces -90 degrees about up, starts paving at once, and
        // takes DummyCam as a child at the master's camera offset.
        if (master) {
            SVertex last = coreSpline.end;
            Quaternion rotation = Quaternion.AngleAxis(-90, Vector3.up);
            transform.rotation = rotation;
            last.rotation = rotation;
            BeginPaving();
            GameObject camera = GameObject.Find("DummyCam");
            if (camera) {
                camera.transform.parent = this.transform;
                camera.transform.localPosition = master.dummyCamOffset;
            }
        }
        // In edit mode pave is set directly, without the doInit resync that BeginPaving requests.
        if (!Application.isPlaying) {
            pave = true;
        }
        if (PaveOnStart) {
            BeginPaving();
        }
        if (OnPaverInit != null) {
            OnPaverInit();
        }
    }

    public void Reset(bool pickType = true)
    {
        // Tears down props, builders, the spline's object in edit mode and every SRenderer, clears
        // the queue, then reruns Init.
        if (!TrackData.me)
        {
            Debug.LogWarning("No Track Data Singleton... you will have to click reset on TrackData to preview track");
        }

        if (PropData.PropHolder)
        {
            // Unity does not allow Destroy outside play mode, so DestroyImmediate is used there.
            if (Application.isPlaying)
            {
                Destroy(PropData.PropHolder);
            }
            else
            {
                DestroyImmediate(PropData.PropHolder);
            }
        }

        foreach (MeshBuilder b in builders)
            b.CleanUp();
        if (physicsBuilder != null)
            physicsBuilder.CleanUp();

        if (!Application.isPlaying && coreSpline != null && coreSpline.gameObject)
            DestroyImmediate(coreSpline.gameObject);

        instructionList.Clear();
        // Back to -1 so Init's SwitchTrackType(startType) is not skipped as a repeat.
        trackType = -1;

        switching = false;

        foreach (SRenderer r in FindObjectsOfType(typeof(SRenderer)))
            Destroy(r.gameObject);

        Init(pickType);
    }

    public void Update() {
        removedMiddle = false;
        // Runs once after BeginPaving, so the spline starts from the current position rather than
        // one left over from earlier.
        if (doInit && coreSpline != null) {
            lastPosition = transform.position;
            coreSpline.position = transform.position;
            doInit = false;
        }

        // Dummy mode moves along world -x by however far the master moved since the last frame,
        // laying straight track at the master's speed.
        if (master) {
            transform.position += (master.transform.position - masterLastPosition).magnitude * Vector3.left;
            masterLastPosition = master.transform.position;
        }

        if (pave) {
            if (Application.isPlaying || DoEditor)
            {
                // The end vertex follows the transform every frame, and the length is the previous
                // vertex's running length plus the live last segment.
                if (coreSpline != null && coreSpline.end != null && coreSpline.end.previous != null)
                {
                    coreSpline.end.position = transform.position;
                    coreSpline.length = coreSpline.end.previous.lengthSoFar + coreSpline.end.toPrevious.magnitude;
                    coreSpline.end.lengthSoFar = coreSpline.length;
                }
                Vector3 disp = lastPosition - transform.position;

                // Example: with jointRadius 4 and trackScale.z 2, a new joint is placed once the
                // object is more than 8 units from the last one.
                if (disp.magnitude > jointRadius * trackScale.z)
                {
                    lastPosition = transform.position;
                    if (coreSpline != null && coreSpline.end != null)
                    {
                        coreSpline.end.AddNext(transform.position);
                        //Remove the end if maxLength is set
                        if (coreSpline.length > maxLength)
                        {
                            // Passes only the excess: a length of 10030 with maxLength 10000 asks
                            // RemoveEnd to drop 30 units from the start.
                            RemoveEnd(coreSpline.length - maxLength);
                        }
                        // CSVertCounter numbers joints in creation order and keeps counting across
                        // trims.
                        coreSpline.end.num = CSVertCounter++;
                        if (coreSpline.end.gameObject)
                            coreSpline.end.gameObject.name = "Core Spline Vert " + coreSpline.end.loopOrder;

                        coreSpline.end.rotation = transform.rotation;
                        // Keeps pitch and yaw but sets roll to zero.
                        coreSpline.end.refRotation = Quaternion.Euler(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, 0);
                        // CatchUpLock stops a second coroutine from starting while one is still
                        // running.
                        if (instructionPointer < instructionList.Count && !CatchUpLock)
                        {
                            StartCoroutine(CatchEmUp());
                        }
                    }
                }

                if (doSpout)
                {
                    for (int i = 0; i < builders.Count; i++)
                    {
                        if (builders[i].spoutRenderer)
                        {
                            builders[i].UpdateSpout();
                        }
                    }
                }
            }
        }
    }

    public void BeginPaving() {
        pave = true;
        doInit = true;
    }

    public void EndPaving() {
        pave = false;
    }

    public void SwitchTrackType(int type = 0) {
        if (DataManager.me)
        {
            // The event is logged before the guards, so calls that are skipped are still logged.
            DataManager.me.LogEvent("SwitchTrack", new Dictionary<string, string> { { "type", type + "" } });
        }

        if (switching) { return; }
        if (trackType == type) { return; }

        Debug.Log("switch " + type);

        trackType = type;

        if (TrackData.me) {
            if (dummy)
                dummy.SwitchTrackType(type);
            
            // Records the scene triangle total at the moment of switching.
            if (instructionList.Count > 0)
                triCursor = MeshBuilder.TotalTriangleCount;

            // Drops instructions queued past the pointer so the new type follows the section now
            // being built, and makes that section lastInstruction.
            if (instructionList.Count - 1 > instructionPointer) {
                instructionList.RemoveRange(instructionPointer + 1, instructionList.Count - instructionPointer - 1);
                lastInstruction = instructionList[instructionPointer];
            }

            MotifInstruction newInstruction = new MotifInstruction(this, TrackData.me.GetRandomLeaf(type), (lastInstruction == null), true);

            // If the current motif has a transition toward the new motif, that transition is
            // queued first so it plays between them.
            if (lastInstruction != null) {
                Motif transMotif = instructionList[instructionPointer].Motif.GetTransition(newInstruction.Motif);

                if (transMotif != null) {
                    MotifInstruction trans = new MotifInstruction(this, transMotif, false, true);
                    AddInstruction(trans, true);
                }
            }

            AddInstruction(newInstruction, true);
        }
        else {
            Debug.LogError("Can't switch track types.  No track data singleton");
        }
    }

    /// <summary>
    /// Coroutine that builds each instruction from the pointer onward and passes every value
    /// yielded by the builders' CatchUp sequences back to Unity. It continues while NextSection
    /// advances.
    /// </summary>
    public IEnumerator CatchEmUp() {

        if (instructionPointer < 0) {
            Debug.LogError("SectionPointer is < 0.  Something is wrong");
            yield break;
        }

        // Held for the whole run; Update checks it to avoid overlapping passes.
        CatchUpLock = true;

        do {
            keepGoing = false;
            if (instructionList.Count > instructionPointer) {
                
                // Highest-LOD builders run first, so the main mesh is finished before the lower
                // LODs and physics.
                for (int i = 0; i < builders.Count; i++) {
                    if (builders[i].highestLOD) {
                        foreach (IEnumerable o in builders[i].CatchUp(instructionList[instructionPointer])) {
                            yield return o;
                        }
                    }
                }

                if (DrawLODs)
                {
                    for (int i = 0; i < builders.Count; i++)
                    {
                        if (!builders[i].highestLOD)
                        {
                            foreach (IEnumerable o in builders[i].CatchUp(instructionList[instructionPointer]))
                            {
                                yield return o;
                            }
                        }
                    }
                }

                if (DrawPhysics)
                {
                    // Physics geometry is built only for motifs that have physics, but the physics
                    // mesh is refreshed on every pass.
                    if (instructionList[instructionPointer].Motif.Physics)
                        foreach (IEnumerable o in physicsBuilder.CatchUp(instructionList[instructionPointer]))
                        {
                            yield return o;
                        }
                    physicsBuilder.trackRenderer.UpdateMesh();
                }
            }
        } while (NextSection () || keepGoing);

        CatchUpLock = false;
    }

    /// <summary>
    /// length is how far past maxLength the spline runs, compared with each vertex's lengthSoFar
    /// measured from where the spline began. Example: excess 10 and joints at 0, 8 and 16: the
    /// first two are removed, since each has an 8-unit segment under 10, and the joint at 16
    /// becomes begin. A segment at least as long as the excess stops the trim.
    /// </summary>
    private void RemoveEnd(float length)
    {
        updateRenders.Clear();
        while (currVert.lengthSoFar < length)
        {
            if (currVert.toNext.magnitude < length)
            {
                currVert.RemoveLoops(updateRenders);

                //Destroy's it's objects and moved the removed vert forward one.
                currVert = currVert.next;
                coreSpline.vertices.Remove(currVert.previous);
                currVert.previous.Destroy();

                coreSpline.begin = currVert;
            }
            else
                break;
        }
        // Renderers are refreshed only after all removals, once each.
        foreach (SRenderer r in updateRenders)
            r.UpdatePositions(true);
    }

    /// <summary>
    /// Removes all the verts between in the radius from the two starting points in the coreSpline
    /// </summary>
    public void RemoveMiddle(SVertex centerVert, Vector3 centerPos, float radius)
    {
        // Walks both ways from centerVert, removing loops from each vertex it leaves while that
        // side's margin is positive, and subtracts each segment walked. Example: radius 5 with
        // 2-unit segments removes loops from the center and the vertices 2 and 4 units ahead; the
        // one at 6 keeps them. A side stops at the spline's end.
        if (!removedMiddle)
        {
            // A local set, separate from the field that RemoveEnd uses.
            HashSet<SRenderer> updateRenders = new HashSet<SRenderer>();
            removedMiddle = true;
            float forwardMargin = radius;
            float backwardMargin = radius;
            SVertex forwardVert = centerVert;
            SVertex backwardVert = centerVert;
            while (forwardMargin > 0 || backwardMargin > 0)
            {
                if (forwardVert.next != null)
                {
                    if (forwardMargin > 0)
                    {
                        forwardVert.RemoveLoops(updateRenders);
                        forwardVert = forwardVert.next;
                    }
                    forwardMargin -= (forwardVert.position - forwardVert.previous.position).magnitude;
                }
                else
                { forwardMargin = 0; }
                if (backwardVert.previous != null)
                {
                    if (backwardMargin > 0)
                    {
                        backwardVert.RemoveLoops(updateRenders);
                        backwardVert = backwardVert.previous;
                    }
                    backwardMargin -= (backwardVert.position - backwardVert.next.position).magnitude;
                }
                else
                { backwardMargin = 0; }
            }
            foreach (SRenderer r in updateRenders)
            {
                r.UpdatePositions(true);
            }
        }
    }

    /// <summary>
    /// Returns true after moving the pointer to the next queued instruction, and false while the
    /// current one's counter is below its choice. At the end of the queue it appends
    /// lastInstruction.GetNext() and retries, so the queue grows as it is used; an empty queue
    /// returns false.
    /// </summary>
    public bool NextSection() {

        if (instructionPointer < (instructionList.Count - 1)) {
            if (instructionPointer > -1 && instructionList[instructionPointer].counter.count < instructionList[instructionPointer].counter.choice) {

                return false;
            }

            MotifInstruction instruction = instructionList[instructionPointer + 1];
            Motif newMotif = instruction.Motif;

            int addBuilders = 0;

            // The builder count follows the LOD level count. For example, 3 levels to 2 gives -1,
            // which removes the last builder and makes the new last one highestLOD; going from no
            // set to 3 levels adds 3 builders.
            if (newMotif.LODSet != currentLODSet) {
                if (currentLODSet) {
                    addBuilders = newMotif.LODSet.LODLevels.Length - currentLODSet.LODLevels.Length;
                }
                else {
                    addBuilders = newMotif.LODSet.LODLevels.Length;
                }
            }

            currentLODSet = newMotif.LODSet;
            //If we need to add/subtract builders to account for LOD changes
            if (addBuilders != 0) {
                float meshLength = 0;
                int n = builders.Count;

                if (addBuilders > 0 && builders.Count > 0) {
                    builders[builders.Count - 1].highestLOD = false;
                }

                if (addBuilders < 0) {
                    builders.RemoveRange(builders.Count + addBuilders, -addBuilders);
                    builders[builders.Count - 1].highestLOD = true;
                }
                else {
                    for (int i = 0; i < addBuilders; i++) {
                        // meshLength stays 0. n is the new builder's index, (n++ == 0) is true
                        // only for the first builder in the list, and the final argument is true
                        // only for the last one added, in line with the highestLOD rule.
                        MeshBuilder b = new MeshBuilder(this, junctionVert, meshLength, n, false, (n++ == 0), i == (addBuilders - 1));
                        b.drawMesh = drawMeshes;
                        builders.Add(b);
                    }
                }

                //Stupid little function to call SetUpTransition on all the meshBuilders
                for (int i = 0; i < builders.Count; i++) {
                    // Transitions are set up only when the builder count changes. Each builder
                    // gets the matching section of the current motif (or null if there is none),
                    // the new section, and the motif scale multiplied componentwise by trackScale.
                    builders[i].SetUpTransition((instructionPointer > -1 && i < instructionList[instructionPointer].Motif.Sections.Count ? instructionList[instructionPointer].Motif.Sections[i] : null), newMotif.Sections[i], Vector3.Scale(newMotif.Scale, trackScale), i);
                }
            }

            if (currentSpout) {
                //Move CenterLineLoop of all sections back behind core spline so that the first spout section will start at 0
                for (int i = 0; i < currentSpout.Sections.Count; i++) {
                    SectionInfo section = currentSpout.Sections[i];
                    if (section != null) {
                        for (int j = 0; j < section.loops.Length; j++) {
                            section.GetLoop(j).position = Vector3.zero;
                        }
                    }

                }
            }
            instructionPointer++;
            return true;
        }
        else //LOOP
        {
            if (instructionList.Count > 0)
            {
                AddInstruction(lastInstruction.GetNext());
                return NextSection();
            }
        }

        return false;
    }

    /// <summary>
    /// distance is the cumulative track length to the end of this instruction: a last distance of
    /// 50, Length 10, motif scale z 1 and trackScale z 2 give 70.
    /// </summary>
    public void AddInstruction(MotifInstruction instruction, bool doTransition = true) {
        float lastDist = 0;

        // The first instruction sets the starting spout; later ones change it only through a
        // transition.
        if (lastInstruction == null) {
            currentSpout = instruction.chosenSpout;
        }
        else {
            lastDist = lastInstruction.distance;
        }

        instruction.distance = lastDist + instruction.Length * Vector3.Scale(instruction.Motif.Scale, trackScale).z;

        
        // When the new motif lacks the current spout, enough instructions must lie ahead of the
        // pointer to cover the warning distance, so successors of the last queued instruction are
        // appended without transitions until their scaled lengths add up to it.
        if (doTransition && lastInstruction != null && !instruction.Motif.HasSpout(currentSpout)) {
            float dist = 0;
            int index = instructionPointer + 1;
            // Makes sure an entry exists at pointer + 1, which receives the warning data even when
            // the warning distance is 0.
            if (index >= instructionList.Count) {
                AddInstruction(instructionList[instructionList.Count - 1].GetNext(), false);
            }
            float warningDist = WarningDistance(instruction);
            while (dist < warningDist) {
                if (index >= instructionList.Count) {
                    AddInstruction(instructionList[instructionList.Count - 1].GetNext(), false);
                }
                dist += instructionList[index].Length * Vector3.Scale(instructionList[index++].Motif.Scale, trackScale).z;
            }

            //Sets warning light where the new spout will occur.
            instructionList[instructionPointer + 1].transitionPoint = instructionList[instructionList.Count - 1].distance;
            // The warning starts warningDist before the transition point, which is the distance at
            // the end of the queue.
            instructionList[instructionPointer + 1].startNextSpout = instructionList[instructionPointer + 1].transitionPoint - warningDist;
            instructionList[instructionPointer + 1].nextSpoutInstruction = instruction;

            currentSpout = instruction.chosenSpout;
        }
        lastInstruction = instruction;
        instructionList.Add(lastInstruction);
    }

    /// <summary>
    /// Chooses a spout for the instruction if it has none, then returns the current spout's
    /// SimpleLength minus the new one's, or 0 when the new one is longer. For example, 30 and 12
    /// give 18, and 30 and 40 give 0; with no current spout the result is 0.
    /// </summary>
    private float WarningDistance(MotifInstruction instruction) {
        if (!instruction.chosenSpout)
            instruction.ChooseSpout();

        float dist = 0;
        if (currentSpout)
            dist = currentSpout.SimpleLength;

        if (instruction.chosenSpout && currentSpout) {

            if (instruction.chosenSpout.SimpleLength > currentSpout.SimpleLength) {
                dist = 0;
            }
            else {
                dist -= instruction.chosenSpout.SimpleLength;
            }
        }

        return dist;
    }
    // <grabGroupVert>

    /// <summary>
    /// returns the position of the vertex counted back from the end of the main core spline,
    /// offset by the start of this section.
    /// </summary>
    /// <returns></returns>

    public Vector3 GetVertPosition(int loop, int vert)
    {

        //grabs the vertice number relative to the corespline
        int index = GameController.MainPaver.coreSpline.vertices.Count - (startOfSection + loop);

        // now goes to that vert and grabs its loop
        SLoop grabLoop = GameController.MainPaver.coreSpline.vertices[index].loop;

        // now grab the vert that we were referring to
        SVertex vertex = grabLoop.vertices[vert];

        // return the vertice position
        return vertex.position;
    }

    /// <summary>
    /// Uses the same count-back index into the main paver's spline as GetVertPosition, and returns
    /// false only when startOfSection + n is 0 or less.
    /// </summary>
    public bool DoesLoopExist(int n)
    {
        //grabs the vertice number relative to the corespline
        int index = GameController.MainPaver.coreSpline.vertices.Count - (startOfSection + n);

        if (index >= GameController.MainPaver.coreSpline.vertices.Count)
        {
            return false;
        }

        return true;
    }

	// </grabGroupVert>

    public JSONObject Settings()
    {
        // Only these four fields are written, with vectors converted through JSONTemplates.
        return JSONObject.Create(settings =>
            {
                settings.AddField("jointRadius", this.jointRadius);
                settings.AddField("maxLength", this.maxLength);
                settings.AddField("scale", JSONTemplates.FromVector3(this.trackScale));
                settings.AddField("offset", JSONTemplates.FromVector3(this.offset));
            });
    }

}
