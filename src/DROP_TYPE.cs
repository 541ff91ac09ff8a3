/*
 * Distinguishes the two kinds of drop: a sticker or a bullet.
 */
using UnityEngine;

public enum DROP_TYPE
{
    STICKER,
    BULLET
}
