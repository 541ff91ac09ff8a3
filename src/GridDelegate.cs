/*
 * Lets a grid ask its delegate to set up each cell by index and report touched cells.
 */
using UnityEngine;

public interface GridDelegate
{
    bool 			CellForGrid		(int index, Button cell, GridView grid);
    void 			OnToucheCell	(Button cell, GridView grid);
}
