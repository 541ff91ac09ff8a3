/*
 * Records a transform's local position and rotation as keyframed curves over a shared global
 * clock, plays them back, and keeps a time-sorted list of named events that fire during playback.
 * FixedUpdate drives everything: on its first tick it captures start values, then each tick either
 * samples the transform into curves (recording) or evaluates the curves and due events (playing).
 * attrs and attrDatas are parallel lists: the name at index i owns the curves at index i, and
 * SaveRecording and LoadRecording keep that pairing. SetStart must run before the first
 * StoreDataKey, because each new curve begins with a key built from the stored start value.
 */
using UnityEngine;
using System.Collections.Generic;
using Ionic.Zlib;

public class OrientationRecorder : MonoBehaviour {
    /// <summary>
    /// Set once SetStart has run; ClearRecording resets it so the next FixedUpdate captures fresh
    /// start values.
    /// </summary>
    private bool startDataSet = false;
    public List<string> attrs = new List<string>();
    public List<CurveAnimData> attrDatas = new List<CurveAnimData>();
    /// <summary>
    /// Values captured by SetStart at startTime, one entry per tracked attribute, looked up by name
    /// in GetStartAttrData.
    /// </summary>
    public List<DataStore> startData = new List<DataStore>();
    private float versionNumber = 1f;

    public bool play;
    public bool record = true;
    public float recordInterval = 0.06f;
    private float internalTime;
    private float lastTimeRecorded;
    private float startTime;
    public string[] trackedAttrs = new string[]{"pos", "rot"};
    /// <summary>
    /// Shared scratch object passed to StoreDataKey and EvalData on every call, so fields left over
    /// from one attribute stay set when the next attribute does not overwrite them.
    /// </summary>
    private DataStore reusableDS = new DataStore();

    /// <summary>
    /// eventTimes, eventAttrs and eventDatas are parallel lists kept in ascending time order by
    /// AddEvent and InsertEvent.
    /// </summary>
    public List<float> eventTimes = new List<float>();
    public List<string> eventAttrs = new List<string>();
    public List<DataStore> eventDatas = new List<DataStore>();
    /// <summary>
    /// Index of the last event handled during playback; -1 means none yet, so EvalEvent starts
    /// scanning at 0.
    /// </summary>
    private int eventIndex = -1;

    public float InternalTime{
        get{
            return internalTime;
        }
        set{
            internalTime = value;
        }
    }

    /// <summary>
    /// Appends to startData rather than replacing it, so calling it twice without ClearRecording
    /// leaves duplicates and GetStartAttrData returns the first.
    /// </summary>
    public virtual void SetStart(){
        startTime = internalTime;
        foreach(string attr in trackedAttrs){
            switch(attr){
                case "rot":
                    startData.Add(new DataStore(){str = attr, q = transform.localRotation});
                    break;
                case "pos":
                    startData.Add(new DataStore(){str = attr, v3 = transform.localPosition});
                    break;
            }
        }
    }

    public DataStore GetStartAttrData(string attr){
        for(int i = 0; i < startData.Count; i++){
            if(startData[i].str == attr){
                return startData[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The first key for an attribute builds two-key curves running from the start value at
    /// startTime to this value at time; later keys are added to the existing curves. This needs a
    /// start entry for the same name, otherwise start is null. Quaternion w goes into the n curve,
    /// which position never uses.
    /// </summary>
    public virtual void StoreDataKey(float time, DataStore data){
        if(!attrs.Contains(data.str)){
            attrs.Add(data.str);
            DataStore start;
            CurveAnimData attrData = new CurveAnimData();
            switch(data.str){
                case "rot":
                    start = GetStartAttrData(data.str);
                    attrData.x = new AnimationCurve(new Keyframe(startTime,start.q.x),new Keyframe(time,data.q.x));
                    attrData.y = new AnimationCurve(new Keyframe(startTime,start.q.y),new Keyframe(time,data.q.y));
                    attrData.z = new AnimationCurve(new Keyframe(startTime,start.q.z),new Keyframe(time,data.q.z));
                    attrData.n = new AnimationCurve(new Keyframe(startTime,start.q.w), new Keyframe(time,data.q.w));
                    break;
                case "pos":
                    start = GetStartAttrData(data.str);
                    attrData.x = new AnimationCurve(new Keyframe(startTime,start.v3.x),new Keyframe(time,data.v3.x));
                    attrData.y = new AnimationCurve(new Keyframe(startTime,start.v3.y),new Keyframe(time,data.v3.y));
                    attrData.z = new AnimationCurve(new Keyframe(startTime,start.v3.z),new Keyframe(time,data.v3.z));
                    break;
            }
            attrDatas.Add(attrData);
        }else{
            // attrs holds no duplicates because of the Contains check above, so this loop finds
            // the single matching index.
            int index = 0;
            for(int i = 0; i < attrs.Count; i++){
                if(data.str == attrs[i]){
                    index = i;
                }
            }
            switch(data.str){
                case "rot":
                    attrDatas[index].x.AddKey(new Keyframe(time,data.q.x));
                    attrDatas[index].y.AddKey(new Keyframe(time,data.q.y));
                    attrDatas[index].z.AddKey(new Keyframe(time,data.q.z));
                    attrDatas[index].n.AddKey(new Keyframe(time,data.q.w));
                    break;
                case "pos":
                    attrDatas[index].x.AddKey(new Keyframe(time,data.v3.x));
                    attrDatas[index].y.AddKey(new Keyframe(time,data.v3.y));
                    attrDatas[index].z.AddKey(new Keyframe(time,data.v3.z));
                    break;
            }
        }
    }

    /// <summary>
    /// Samples every attribute's curves at time and hands the result to EvalData. Position needs
    /// the x, y and z curves to have keys; rotation also needs n, so a position attribute fills v3
    /// only.
    /// </summary>
    public void EvalTime(float time){
        for(int i = 0; i < attrs.Count; i++){
            reusableDS.str = attrs[i];
            if(attrDatas[i].n != null && attrDatas[i].n.keys.Length > 0){
                reusableDS.n = attrDatas[i].n.Evaluate(time);
            }
            // Copied through unchanged; it is never evaluated as a curve.
            reusableDS.i = attrDatas[i].i;
            if(attrDatas[i].x != null && attrDatas[i].y != null && attrDatas[i].z != null && attrDatas[i].x.keys.Length > 0 && attrDatas[i].y.keys.Length > 0 && attrDatas[i].z.keys.Length > 0){
                reusableDS.v3 = new Vector3(attrDatas[i].x.Evaluate(time),attrDatas[i].y.Evaluate(time),attrDatas[i].z.Evaluate(time));
            }
            if(attrDatas[i].x != null 
            && attrDatas[i].y != null 
            && attrDatas[i].z != null 
            && attrDatas[i].n != null 
            && attrDatas[i].x.keys.Length > 0 
            && attrDatas[i].y.keys.Length > 0 
            && attrDatas[i].z.keys.Length > 0 
            && attrDatas[i].n.keys.Length > 0){
                reusableDS.q = new Quaternion(attrDatas[i].x.Evaluate(time),attrDatas[i].y.Evaluate(time),attrDatas[i].z.Evaluate(time),attrDatas[i].n.Evaluate(time));
            }
            EvalData(reusableDS);
        }
    }

    /// <summary>
    /// Longest time of any recorded key or event. Only the last key of each curve and the last
    /// event are checked, which works because keys and events are kept in time order. The result
    /// never goes below 0.
    /// </summary>
    public float GetTotalRunTime(){
        float result = 0f;
        for(int i = 0; i < attrs.Count; i++){
            if(attrDatas[i].n != null 
            && attrDatas[i].n.keys.Length > 0 
            && attrDatas[i].n.keys[attrDatas[i].n.keys.Length - 1].time > result)
                result = attrDatas[i].n.keys[attrDatas[i].n.keys.Length - 1].time;
            if(attrDatas[i].x != null 
            && attrDatas[i].x.keys.Length > 0 
            && attrDatas[i].x.keys[attrDatas[i].x.keys.Length - 1].time > result)
                result = attrDatas[i].x.keys[attrDatas[i].x.keys.Length - 1].time;
            if(attrDatas[i].y != null 
            && attrDatas[i].y.keys.Length > 0 
            && attrDatas[i].y.keys[attrDatas[i].y.keys.Length - 1].time > result)
                result = attrDatas[i].y.keys[attrDatas[i].y.keys.Length - 1].time;
            if(attrDatas[i].z != null 
            && attrDatas[i].z.keys.Length > 0 
            && attrDatas[i].z.keys[attrDatas[i].z.keys.Length - 1].time > result)
                result = attrDatas[i].z.keys[attrDatas[i].z.keys.Length - 1].time;
        }
        if(eventTimes.Count > 0 && eventTimes[eventTimes.Count - 1] > result){
            result = eventTimes[eventTimes.Count -1];
        }
        return result;
    }

    /// <summary>
    /// Applies one sampled attribute to the transform; names other than "pos" and "rot" are
    /// ignored, and subclasses can override this to handle more.
    /// </summary>
    public virtual void EvalData(DataStore data){
        switch(data.str){
            case "pos":
                transform.localPosition = data.v3;
                break;
            case "rot":
                transform.localRotation = data.q;
                break;
        }
    }

    /// <summary>
    /// Samples the tracked attributes into curves at the current internalTime through StoreDataKey;
    /// unknown names in trackedAttrs are skipped.
    /// </summary>
    public virtual void RecordCurrent(){
        for(int i = 0; i < trackedAttrs.Length; i++){
            reusableDS.str = trackedAttrs[i];
            switch(trackedAttrs[i]){
                case "pos":
                    reusableDS.v3 = transform.localPosition;
                    StoreDataKey(internalTime, reusableDS);
                    break;
                case "rot":
                    reusableDS.q = transform.localRotation;
                    StoreDataKey(internalTime, reusableDS);
                    break;
            }
        }
    }

    /// <summary>
    /// Walks events after eventIndex up to time. An event at most 0.1 seconds old is fired; an
    /// older one is only marked as passed, so jumping far ahead skips stale events instead of
    /// firing them all. For example, with events at 1.0 and 1.95 and time 2.0, the first only moves
    /// eventIndex and the second fires.
    /// </summary>
    public void EvalEvent(float time){
        for(int i = eventIndex + 1; i < eventTimes.Count && eventTimes[i] <= time; i++){
            if(time - eventTimes[i] <= .1f){
                EvalEventN(i);
            }else{
                eventIndex = i;
            }
        }
    }

    /// <summary>
    /// Guards against an out-of-range index, then records n as handled before dispatching.
    /// </summary>
    private void EvalEventN(int n){
        if(n >= eventTimes.Count){
            Debug.Log("past end of events to eval");
            return;
        }
        if( n < 0){
            Debug.Log("before events recorded");
            return;
        }
        eventIndex = n;
        EventSwitch(eventAttrs[n], eventDatas[n]);
    }

    /// <summary>
    /// Dispatch point for subclasses; this base version only logs the attribute name.
    /// </summary>
    public virtual void EventSwitch(string attr, DataStore data){
        switch(attr){

            default:
                Debug.Log("event switch fell through on: " + attr);
                break;
        }
    }

    /// <summary>
    /// Appends when time is at or after the last event, otherwise inserts in order, so the lists
    /// stay sorted.
    /// </summary>
    public void AddEvent(float time, string attr, DataStore data){
        if(eventTimes.Count > 0 && eventTimes[eventTimes.Count - 1] > time){
            InsertEvent(time, attr, data);
        }else{
            eventTimes.Add(time);
            eventAttrs.Add(attr);
            eventDatas.Add(data);
        }
    }

    /// <summary>
    /// Returns the index of the last event strictly earlier than time, or -1 if there is none. For
    /// times [1,2,2,3] and time 2 it steps down from 3 and stops at index 0.
    /// </summary>
    public int GetTimeIndex(float time){
        int result = eventTimes.Count - 1;
        for(int i = result; i >= 0; i--){
            if(eventTimes[i] < time){break;}
            result --;
        }
        return result;
    }

    public void InsertEvent(float time, string attr, DataStore data){
        // One past the last earlier event, so a new event goes before any existing events with the
        // same time: inserting 2 into [1,2,2,3] puts it at index 1.
        int insertIndex = GetTimeIndex(time) + 1;
        eventTimes.Insert(insertIndex,time);
        eventAttrs.Insert(insertIndex,attr);
        eventDatas.Insert(insertIndex,data);
    }

    public void ClearEventData(){
        eventTimes.Clear();
        eventAttrs.Clear();
        eventDatas.Clear();
    }

    /// <summary>
    /// Writes each event as an object with "time", "attr" and "data" fields, which are the fields
    /// LoadEventData reads back.
    /// </summary>
    public virtual JSONObject SaveEventData(){
        JSONObject result = JSONObject.Create();
        for(int i = 0; i < eventTimes.Count; i++){
            result.Add(delegate(JSONObject obj){
                obj.AddField("time",eventTimes[i]);
                obj.AddField("attr",eventAttrs[i]);
                obj.AddField("data",eventDatas[i].Save());
            });
        }
        return result;
    }

    /// <summary>
    /// Goes through AddEvent, so loaded events merge into any existing events in time order instead
    /// of replacing them.
    /// </summary>
    public virtual void LoadEventData(JSONObject obj){
        for(int i = 0; i < obj.list.Count; i++){
            DataStore ds = new DataStore();
            ds.Load(obj.list[i].GetField("data"));
            AddEvent(obj.list[i].GetField("time").n,obj.list[i].GetField("attr").str,ds);
        }
    }

    /// <summary>
    /// Time comes from the global TimeRecordController clock rather than from Unity time, so every
    /// recorder shares one timeline.
    /// </summary>
    public virtual void FixedUpdate(){
        internalTime = TimeRecordController.me.globalTime;
        if(!startDataSet){
            SetStart();
            startDataSet = true;
        }
        if(play){
            EvalTime(internalTime);
            // When the clock moves backwards, step eventIndex back to the last event not after the
            // current time so those events can fire again.
            while(eventIndex >= 0 && eventTimes[eventIndex] > internalTime){
                eventIndex--;
            }
            EvalEvent(internalTime);
        }
        else{
            // With lastTimeRecorded starting at 0, the first sample is taken once the clock passes
            // recordInterval, and then each time more than recordInterval has passed since the
            // last sample.
            if(record && internalTime - lastTimeRecorded > recordInterval){
                RecordCurrent();
                lastTimeRecorded = internalTime;
            }
        }
    }

    public virtual void ClearRecording(){
        attrs.Clear();
        attrDatas.Clear();
        startData.Clear();
        startDataSet = false;
        ClearEventData();
        eventIndex = -1;
    }

    /// <summary>
    /// attrs and attrDatas are written as two arrays in matching order; events are written only
    /// when there are any.
    /// </summary>
    public virtual JSONObject SaveRecording(){
        JSONObject result = JSONObject.Create();
        JSONObject attrNames = JSONObject.Create();
        JSONObject animCurves = JSONObject.Create();
        for(int i = 0; i < attrs.Count; i++){
            attrNames.Add(attrs[i]);
            animCurves.Add(attrDatas[i].Save());
        }
        result.AddField("attrs",attrNames);
        result.AddField("attrDatas",animCurves);
        if(eventTimes.Count > 0){
            result.AddField("events",SaveEventData());
        }
        result.AddField("Version#",versionNumber);
        return result;
    }

    /// <summary>
    /// Turns recording off so loaded curves are not overwritten by new samples. Curves for names
    /// already present are loaded into the existing CurveAnimData; new names get a new entry. Names
    /// and curves are paired by array position.
    /// </summary>
    public void LoadRecording(JSONObject data){
        record = false;
        if(data.HasField("attrs")
            && data.HasField("attrDatas")){
            JSONObject attrNames = data.GetField("attrs");
            JSONObject animCurves = data.GetField("attrDatas");
            if(attrNames.type == JSONObject.Type.ARRAY){
                for(int i = 0; i < attrNames.list.Count; i++){
                    if(!attrs.Contains(attrNames.list[i].str)){
                        attrs.Add(attrNames.list[i].str);
                        attrDatas.Add(CurveAnimData.Create(animCurves.list[i]));
                    }else{
                        int index = 0;
                        for(int j = 0; j < attrs.Count; j++){
                            if(attrs[j] == attrNames.list[i].str){
                                index = j;
                            }
                        }
                        attrDatas[index].Load(animCurves.list[i]);
                    }
                }
            }
        }
        if(data.HasField("events")){
            LoadEventData(data.GetField("events"));
        }
    }
}
