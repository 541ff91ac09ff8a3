/*
 * Data-source contract for a list: item count, per-row cell setup and touch handling.
 */
using UnityEngine;



public interface IListDelegate
{
    int 			NumItems();
    bool     		CellForRow		(int row, Button cell, ListView list);
    void         	OnToucheCell	(Button cell, ListView list);
}
