/*
 * A vertical list of cell Buttons, one per row, made from cellPrefab under this object. The owner
 * fills each cell (CellForRow) until it returns false or NumItems rows are made; touching a cell
 * tells the owner (OnToucheCell) and then makes that row the selected one.
 */
using UnityEngine;
using System.Collections.Generic;

public class ListView : MonoBehaviour, ActionAcceptor
{
	public IListDelegate owner;

	public Button cellPrefab;

	/// <summary>
	/// World units from one row to the next, downwards.
	/// </summary>
	public float rowHeight = 1f;

	int selectedIndex = -1;

	/// <summary>
	/// Row of the last touched cell, -1 for none.
	/// </summary>
	public int SelectedIndex
	{
		get { return selectedIndex; }
	}

	List<Button> cells = new List<Button>();

	/// <summary>
	/// Throws the cells away and asks the owner for them again; nothing is selected after.
	/// </summary>
	public void Reset()
	{
		foreach (Button cell in cells)
		{
			if (cell)
				Destroy(cell.gameObject);
		}
		cells.Clear();
		selectedIndex = -1;

		if (owner == null)
			return;
		if (cellPrefab == null)
		{
			Debug.LogWarning("ListView has no cellPrefab", this);
			return;
		}

		int numItems = owner.NumItems();
		for (int row = 0; numItems < 0 || row < numItems; row++)
		{
			Button cell = (Button)Instantiate(cellPrefab);
			cell.name = cellPrefab.name + " " + row;
			cell.transform.parent = transform;
			cell.transform.localPosition = Vector3.down * rowHeight * row;
			cell.transform.localRotation = Quaternion.identity;
			Utility.SetLayerRecursively(cell.gameObject, gameObject.layer);
			cell.doPosition = false;
			cell.acceptor = this;
			cell.row = row;
			cell.gameObject.SetActive(true);

			if (!owner.CellForRow(row, cell, this))
			{
				Destroy(cell.gameObject);
				break;
			}
			cells.Add(cell);
		}
	}

	public void DoButtonDown(Button button, int buttonNum, bool isTouch = false)
	{
	}

	public void DoButtonUp(Button button, int buttonNum, bool isTouch = false)
	{
		if (owner != null)
			owner.OnToucheCell(button, this);
		selectedIndex = button.row;
	}

	public void DoTouchMove(Button button, int buttonNum, bool isTouch = false)
	{
	}
}
