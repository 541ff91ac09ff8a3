/*
 * Input contract for objects that react to button down, button up and touch-move events.
 */
using UnityEngine;

public interface ActionAcceptor
{
    void DoButtonDown(Button button, int buttonNum, bool isTouch = false);
    void DoButtonUp(Button button, int buttonNum, bool isTouch = false);
    void DoTouchMove(Button button, int buttonNum, bool isTouch = false);
}
