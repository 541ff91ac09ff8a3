/*
 * Names the section, spout and cap pieces of spawned geometry.
 */
using UnityEngine;

public enum MESH_PART
{
    SECTION,
    SPOUT,
    CAP
}
