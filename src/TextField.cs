/*
 * A clickable text box that takes keyboard input while it is being edited. Clicking one field ends
 * editing in every other field through a static list built on demand, and the static CaptureInput
 * flag shows that typing is in progress. Tab and Shift-Tab move editing to the linked next or
 * previous field, and defaultText is shown while the field is empty and not being edited.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(NineTile)),
 RequireComponent(typeof(MeshRenderer)),
 RequireComponent(typeof(TextMesh))]
public class TextField : Button
{
	string _text = string.Empty;
    TextMesh _textMesh;
    static List<TextField> allTextFields;
    static int tabFrame = -1; // the frame a Tab last moved the focus: once a press
    public static bool CaptureInput;
    
	public string defaultText;
	public string passwordChar;
    
    public TextField previous, next;
    
    bool editing = false;

    TextMesh textMesh
    {
        get
        {
            if(_textMesh == null)
                _textMesh = GetComponent<TextMesh>();
            return _textMesh;
        }
    }

    public string Text
	{
        get { return _text; }
        set
        {
            _text = value;
            // With passwordChar set, the mesh shows it once per character, so "abc" with "*" shows
            // "***", while Text keeps the real string.
            if(!string.IsNullOrEmpty(passwordChar))
            {
                var s = string.Empty;
                for(int i = 0; i < _text.Length; i++)
                    s += passwordChar;
                textMesh.text = s;
            }
            else
                textMesh.text = _text;
        }
    }

    public bool Editing
    {
        get { return editing; }
        set
        {
            // Starting an edit clears the placeholder, and ending one with nothing typed puts it
            // back.
            if(value)//editing is being set to true
            {
                if(this.Text == defaultText)
                    Text = string.Empty;
            }
            else if(string.IsNullOrEmpty(this.Text))
                Text = defaultText;

            editing = value;
            CaptureInput = value;
        }
    }

    public override void Awake()
    {
        base.Awake();
        // Clearing the cached list makes the next UnsetAllOtherTextFields search the scene again.
        allTextFields = null;
        if(string.IsNullOrEmpty(Text))
            Text = defaultText;
    }

    public override bool OnButtonUp(int buttonNum = 0, bool isTouch = false)
    {
        if(base.OnButtonUp(buttonNum, isTouch))
        {
            UnsetAllOtherTextFields(this);
            Editing = !Editing;
            CaptureInput = Editing;
            return true;
        }
        return false;
    }

    public override void Update()
    {
        foreach(Transform child in transform)
            child.gameObject.SetActive(Editing);

        // tabFrame is shared by every field, so the first field to handle a Tab blocks the rest
        // that frame; otherwise the newly focused field would see the same press and move focus
        // again.
        if((Editing || !CaptureInput) && Input.GetKeyDown(KeyCode.Tab) && tabFrame != Time.frameCount)//the field being edited moves on, or any while none is
        {
            if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))//shift-tab = go through textfields in reverse order
            {
                if(previous) {
                    tabFrame = Time.frameCount;
                    Editing = false;
                    previous.Editing = true;
                    return;
                }
            }
            else if(next) {
                tabFrame = Time.frameCount;
                Editing = false;
                next.Editing = true;
                return;
            }
        }
        
        if(Editing)
        {
            // The frame's typed characters are applied in order: backspace removes one character
            // if there is any, Enter or Return ends editing, and anything else is appended.
            foreach(char c in Input.inputString)
                if(c == "\b"[0])//back space key
                {
                    if(Text.Length != 0)
                        Text = Text.Substring(0, Text.Length - 1);
                }
                else if(c == "\n"[0] || c == "\r"[0])//enter/return key
                {
                    Editing = false;
                }
                else
                    Text += c;
        }
    }

    void OnDisable() // its screen went out
    {
        if (editing)
            Editing = false;
    }

    void OnLoadLevel(int level)
    {
        allTextFields = null;
    }

    public static void UnsetAllOtherTextFields(TextField except = null)
    {
        // The list is built once from every TextField in the scene and reused until Awake or
        // OnLoadLevel clears it.
        if(allTextFields == null)
            allTextFields = new List<TextField>(FindObjectsOfType<TextField>());

        foreach(var textField in allTextFields)
            if(textField != except)
                textField.Editing = false;
    }
}
