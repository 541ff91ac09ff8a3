/*
 * A grid of cell Buttons made from cellPrefab under this object, filled row by row, columns
 * wide. The owner fills each cell (CellForGrid) for indices below numItemsTotal until it returns
 * false; touching a cell tells the owner (OnToucheCell). The owner finds a cell's parts only
 * once they are active, so a grid reset while hidden is built in its first frame shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class GridView : MonoBehaviour, ActionAcceptor
{
	public GridDelegate owner;

	public int numItemsTotal;

	public Button cellPrefab;

	public int columns = 4;

	/// <summary>
	/// World units between neighbouring cells: x to the right, y downwards.
	/// </summary>
	public Vector2 cellSpacing = new Vector2(1f, 1f);

	List<Button> cells = new List<Button>();

	int builtItemsTotal = -1;

	bool buildWhenShown;

	/// <summary>
	/// Throws the cells away and asks the owner for them again.
	/// </summary>
	public void Reset()
	{
		foreach (Button cell in cells)
		{
			if (cell)
				Destroy(cell.gameObject);
		}
		cells.Clear();
		builtItemsTotal = numItemsTotal;

		buildWhenShown = !gameObject.activeInHierarchy;
		if (owner == null || buildWhenShown)
			return;
		if (cellPrefab == null)
		{
			Debug.LogWarning("GridView has no cellPrefab", this);
			return;
		}

		for (int index = 0; index < numItemsTotal; index++)
		{
			Button cell = (Button)Instantiate(cellPrefab);
			cell.name = cellPrefab.name + " " + index;
			cell.transform.parent = transform;
			cell.transform.localRotation = Quaternion.identity;
			PlaceCell(cell, index);
			Utility.SetLayerRecursively(cell.gameObject, gameObject.layer);
			cell.doPosition = false;
			cell.acceptor = this;
			cell.row = index;
			cell.gameObject.SetActive(true);

			if (!owner.CellForGrid(index, cell, this))
			{
				Destroy(cell.gameObject);
				break;
			}
			cells.Add(cell);
		}
	}

	void Update()
	{
		if (buildWhenShown)
			Reset();
	}

	/// <summary>
	/// Remakes the cells when numItemsTotal has changed since the last build, and keeps the cells
	/// in their grid places.
	/// </summary>
	public void UpdateList()
	{
		if (numItemsTotal != builtItemsTotal)
			Reset();
		for (int i = 0; i < cells.Count; i++)
		{
			if (cells[i])
				PlaceCell(cells[i], i);
		}
	}

	void PlaceCell(Button cell, int index)
	{
		int perRow = Mathf.Max(1, columns);
		cell.transform.localPosition = new Vector3((index % perRow) * cellSpacing.x, -(index / perRow) * cellSpacing.y, 0f);
	}

	public void DoButtonDown(Button button, int buttonNum, bool isTouch = false)
	{
	}

	public void DoButtonUp(Button button, int buttonNum, bool isTouch = false)
	{
		if (owner != null)
			owner.OnToucheCell(button, this);
	}

	public void DoTouchMove(Button button, int buttonNum, bool isTouch = false)
	{
	}
}
