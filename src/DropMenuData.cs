/*
 * Inspector-set links from a drop menu to its buttons, each button holding a Drop.
 */
using UnityEngine;

public class DropMenuButtonData : MonoBehaviour
{
    public Drop drop;
}
public class DropMenuData : MonoBehaviour
{
    public DropMenuButtonData[] buttons;
}
