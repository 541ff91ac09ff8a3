/*
 * Builds the kernel, puts a numbered TextMesh label at each template vertex, and lets the arrow
 * keys move a cursor vertex. Left and right step along the cursor's loop. Up and down jump to the
 * linked vertex on the next or previous loop.
 */
using UnityEngine;

public class DrawMesh : MonoBehaviour {
	[HideInInspector]
	public GameObject text;

	public bool numbers = false;

	private SLoop loop;

	private SVertex cursor;

	public TBKernel kernel;

	void Start () {
		Init();
	}

	public void Init()
	{
		// SetUp must run before the first loop and its first vertex are read.
		kernel.SetUp(true);
		loop = kernel.loops[0];
		cursor = loop.vertices[0];

		foreach (SVertex v in kernel.template.vertices) {
			GameObject c = (GameObject)Instantiate (text);
			c.transform.parent = this.transform;
			TextMesh t = c.GetComponent<TextMesh>();

			t.transform.position = v.position;
			t.text = v.num + "";
		}	
	}

	void Update () {
		if (Input.GetKeyDown(KeyCode.LeftArrow) && cursor.previous != null) {
			cursor = cursor.previous;
		}
		if (Input.GetKeyDown(KeyCode.RightArrow) && cursor.next != null) {
			cursor = cursor.next;
		}

		if (Input.GetKeyDown(KeyCode.UpArrow) && cursor.nextLoop != null) {
			foreach (SLink l in cursor.neighbors) {
				if (l.toVert.loop == cursor.nextLoop) {
					loop = cursor.nextLoop;
					cursor = l.toVert;
					// Returning ends this frame's input handling, so the Down check is skipped
					// after an Up jump.
					return;
				}
			}
		}
		if (Input.GetKeyDown(KeyCode.DownArrow) && cursor.previousLoop != null) {
			foreach (SLink l in cursor.neighbors) {
				if (l.toVert.loop == cursor.previousLoop) {
					loop = cursor.previousLoop;
					cursor = l.toVert;
					return;
				}
			}
		}
	}
}
